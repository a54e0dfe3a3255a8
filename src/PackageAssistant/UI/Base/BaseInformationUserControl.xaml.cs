/*
 * Shows a user control as a modal information box inside its own InformationWindow, which the
 * constructor builds once along with its view model. ShowDialog first applies any maximum sizes
 * set on the box view model. It then copies the minimum sizes, title height and title to the
 * window view model, binds the box view model as DataContext, and blocks on ShowDialog. The
 * returned task is already complete by then, because Dispatcher.Invoke waits for the delegate and
 * TrySetResult runs in the finally block.
 */
using PackageAssistant.UI.Windows;
using PackageAssistant.ViewModels.Base;
using PackageAssistant.ViewModels.Windows;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PackageAssistant.UI.Base
{
    public class BaseInformationUserControl : UserControl
    {
        #region Properties

        private InformationWindow mDialogWindow;

        #endregion Properties

        #region Public properties

        public string Title { get; set; }

        public int WindowMinimumWidth { get; set; } = 250;

        public int WindowMinimumHeight { get; set; } = 100;

        public int TitleHeight { get; set; } = 30;

        #endregion Public properties

        #region Methods

        public BaseInformationUserControl()
        {
            mDialogWindow = new InformationWindow();

            mDialogWindow.ViewModel = new InformationWindowViewModel(mDialogWindow);
        }

        #endregion Methods

        #region Public methods

        public Task ShowDialog<T>(T viewModel = null) where T : BaseInformationBoxViewModel, new()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    T vm = viewModel ?? new T();

                    // Limits are copied only when they are set. A WindowMaxHeight of 300 caps the
                    // window at 300, while the default value leaves the window's existing limit
                    // unchanged.
                    if (vm.WindowMaxHeight != default)
                    {
                        mDialogWindow.MaxHeight = vm.WindowMaxHeight;
                    }

                    if (vm.WindowMaxWidth != default)
                    {
                        mDialogWindow.MaxWidth = vm.WindowMaxWidth;
                    }

                    mDialogWindow.ViewModel.WindowMinimumWidth = WindowMinimumWidth;
                    mDialogWindow.ViewModel.WindowMinimumHeight = WindowMinimumHeight;
                    mDialogWindow.ViewModel.TitleHeight = TitleHeight;
                    // Falls back to this control's Title when the view model title is null or
                    // empty.
                    mDialogWindow.ViewModel.Title = string.IsNullOrEmpty(vm.Title) ? Title : vm.Title;
                    vm.CloseCommand = mDialogWindow.ViewModel.CloseCommand;
                    vm.Window = mDialogWindow;
                    mDialogWindow.ViewModel.Content = this;
                    DataContext = vm;

                    // The owner is assigned only when the main window is a MainWindow; otherwise
                    // the box is shown with no owner.
                    if (Application.Current.MainWindow is MainWindow)
                    {
                        mDialogWindow.Owner = Application.Current.MainWindow;
                    }

                    mDialogWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    mDialogWindow.ShowDialog();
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
