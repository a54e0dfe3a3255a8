using MVVMBase.Commands;
using System.Windows;
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Base
{
    public class WindowViewModel : PackageAssistantBaseViewModel
    {
        #region Constructors
        public WindowViewModel(Window window) : base(window)
        {
            CloseCommand = new MvvmCommand(_ => Window.Close());
        }
        #endregion

        #region Properties - Public
        public int WindowMinimumWidth { get => GetValue<int>(); set => SetValue(value); }

        public int WindowMinimumHeight { get => GetValue<int>(); set => SetValue(value); }

        public int TitleHeight { get => GetValue<int>(); set => SetValue(value); }
        #endregion

        #region Commands - Public Properties
        public ICommand CloseCommand { get; }
        #endregion
    }
}
