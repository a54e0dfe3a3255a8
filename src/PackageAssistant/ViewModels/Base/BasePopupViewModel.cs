/*
 * Two popup base view models that hold an open/closed flag, set to true or false by their open and
 * close commands. Both raise ChangeControlVisible so other view models can react when a popup
 * opens or closes. The full variant stores the flag through the base GetValue/SetValue storage.
 * The tiny variant keeps it in a private field and raises OnPropertyChanged itself, and its open
 * and close methods are virtual so subclasses can override them.
 */
using App;
using System;
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Base
{
    public class BasePopupViewModel : PackageAssistantBaseViewModel
    {
        public event EventHandler<VisibilityEventArgs> ChangeControlVisible;

        void OpenControl(object executeParam) => ControlVisible = true;
        void CloseControl(object executeParam) => ControlVisible = false;       

        public BasePopupViewModel()
        {
            ControlVisible = false;
            OpenControlCommand = new MVVMBase.Commands.MvvmCommand(OpenControl);
            CloseControlCommand = new MVVMBase.Commands.MvvmCommand(CloseControl);
        }

        public bool ControlVisible
        {
            get => GetValue<bool>();
            set
            {
                // Assigning the current value again does nothing, so the event fires only on a
                // real change: going from false to true raises it once, and a second true raises
                // nothing.
                if (value != ControlVisible)
                {
                    SetValue(value);
                    // The event is raised after the new value is stored, so handlers that read
                    // ControlVisible see the updated state.
                    ChangeControlVisible?.Invoke(this, new VisibilityEventArgs(value));
                }
            }
        }
        public ICommand OpenControlCommand { get; set; }
        public ICommand CloseControlCommand { get; set; }
    }
    /// <summary>
    /// Same open/close contract as the class above, but built on the tiny base view model, which
    /// has no GetValue/SetValue storage.
    /// </summary>
    public class TinyBasePopupViewModel : TinyPackageAssistantBaseViewModel
    {
        private bool _controlVisible;

        protected virtual void OpenControl(object executeParam) => ControlVisible = true;
        protected virtual void CloseControl(object executeParam) => ControlVisible = false;

        public TinyBasePopupViewModel()
        {
            _controlVisible = false;
            OpenControlCommand = new MVVMBase.Commands.MvvmCommand(OpenControl);
            CloseControlCommand = new MVVMBase.Commands.MvvmCommand(CloseControl);
        }

        public bool ControlVisible
        {
            get => _controlVisible;
            set
            {
                if (value != ControlVisible)
                {
                    _controlVisible = value;
                    // The binding notification goes out before ChangeControlVisible, so the view
                    // is updated before any subscriber runs.
                    OnPropertyChanged(nameof(ControlVisible));
                    ChangeControlVisible?.Invoke(this, new VisibilityEventArgs(value));
                }
            }
        }
        public ICommand OpenControlCommand { get; set; }
        public ICommand CloseControlCommand { get; set; }


        public event EventHandler<VisibilityEventArgs> ChangeControlVisible;
    }
}
