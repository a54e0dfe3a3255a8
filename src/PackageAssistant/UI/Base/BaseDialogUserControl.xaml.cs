/*
 * Hosts a user control in its own DialogWindow and shows it as a popup bound to a dialog view
 * model. The constructor creates the window and its view model once for each control. ShowDialog
 * copies this control's size and title settings to that window view model, links the dialog view
 * model to the window, its close command and this control, and then shows the window on the UI
 * thread.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using PackageAssistant.UI.Windows;
using PackageAssistant.ViewModels.Base;
using PackageAssistant.ViewModels.Windows;

namespace PackageAssistant.UI.Base
{
    public class BaseDialogUserControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Created in the constructor and reused by every ShowDialog call on this control.
        /// </summary>
        private DialogWindow mDialogWindow;

        #endregion Properties

        #region Public properties

        public string Title { get; set; }

        public int WindowMinimumWidth { get; set; } = 500;

        public int WindowMinimumHeight { get; set; } = 400;

        public int TitleHeight { get; set; } = 30;

        #endregion Public properties

        #region Methods

        public BaseDialogUserControl()
        {
            mDialogWindow = new DialogWindow();

            mDialogWindow.ViewModel = new DialogWindowViewModel(mDialogWindow);
        }

        #endregion Methods

        #region Public methods

        /// <summary>
        /// The returned task is already complete when the call returns, because Dispatcher.Invoke
        /// runs the delegate synchronously. For a modal dialog, that happens only after the window
        /// closes.
        /// </summary>
        public Task ShowDialog<T>(T viewModel = null) where T : BaseDialogViewModel, new()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // If no view model is passed, a new T is created with default values.
                    T vm = viewModel ?? new T();

                    mDialogWindow.ViewModel.WindowMinimumWidth = WindowMinimumWidth;
                    mDialogWindow.ViewModel.WindowMinimumHeight = WindowMinimumHeight;
                    mDialogWindow.ViewModel.TitleHeight = TitleHeight;
                    // A non-empty view model title takes priority. With vm.Title "" and Title
                    // "Backup", the window shows "Backup".
                    mDialogWindow.ViewModel.Title = string.IsNullOrEmpty(vm.Title) ? Title : vm.Title;
                    vm.Window = mDialogWindow;
                    vm.CloseCommand = mDialogWindow.ViewModel.CloseCommand;
                    vm.CurrentControl = this;
                    mDialogWindow.ViewModel.Content = this;
                    DataContext = vm;
                    mDialogWindow.Owner = Application.Current.MainWindow;

                    // When true, ShowDialog makes the window modal and blocks until it closes;
                    // otherwise Show returns at once.
                    if (vm.BlurAnotherWindows)
                    {
                        mDialogWindow.ShowDialog();
                    }
                    else
                    {
                        mDialogWindow.Show();
                    }
                }
                finally
                {
                    tcs.TrySetResult(true);
                }
            });

            return tcs.Task;
        }

        #endregion Public methods
    }
}
