/*
 * Transfer-process page that slides and fades out to the right when unloaded. While it is visible,
 * pressing Ctrl+A on the main window selects all transfer buttons through the view model. Both
 * constructors do the same setup, and the second one also hands the view model to the base page.
 * The shortcut listens on the main window rather than the page, so it fires wherever keyboard
 * focus is in the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PackageAssistant.Animations;
using PackageAssistant.ViewModels.Pages;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for DeviceTransferProcessPage.xaml
    /// </summary>
    public partial class DeviceTransferProcessPage : BasePage<TransferProcessViewModel>
    {
        #region Constructors
        /// <summary>
        /// Instantiates a new instance of the <see cref="DeviceTransferProcessPage"/> class.
        /// </summary>
        public DeviceTransferProcessPage()
        {
            InitializeComponent();
            // This is set after InitializeComponent and picks the animation used when the page
            // leaves.
            PageUnloadAnimation = PageAnimation.SlideAndFadeOutToRight;

            // Each constructor registers this handler; a constructor that skipped it would leave
            // the page without the Ctrl+A shortcut.
            IsVisibleChanged += DeviceTransferProcessPage_IsVisibleChanged;
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="DeviceTransferProcessPage"/> class.
        /// </summary>
        public DeviceTransferProcessPage(TransferProcessViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
            PageUnloadAnimation = PageAnimation.SlideAndFadeOutToRight;

            IsVisibleChanged += DeviceTransferProcessPage_IsVisibleChanged;
        }

        private void DeviceTransferProcessPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var mainWindow = Application.Current.MainWindow;

            // Subscribing on show and unsubscribing on hide keeps a hidden page from reacting to
            // window key presses.
            if (e.NewValue is bool isVisible && isVisible == true)
            {
                mainWindow.KeyDown += Window_KeyDown;
            }
            else
            {
                mainWindow.KeyDown -= Window_KeyDown;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // The modifiers must equal Control exactly, so Ctrl+Shift+A is ignored, and a
            // DataContext of another type makes the call do nothing.
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                (DataContext as TransferProcessViewModel)?.SelectAllTransferButtonsCommand.Execute(null);
            }
        }
        #endregion
    }
}
