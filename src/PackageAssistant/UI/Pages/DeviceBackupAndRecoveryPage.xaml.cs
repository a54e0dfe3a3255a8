/*
 * Device backup and recovery page bound to a DeviceBackupAndRecoveryViewModel. Both constructors
 * load the XAML and set the page to slide and fade out to the right when it unloads.
 */
using PackageAssistant.Animations;
using PackageAssistant.ViewModels.Pages;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for DeviceBackupAndRecoveryPage.xaml
    /// </summary>
    public partial class DeviceBackupAndRecoveryPage : BasePage<DeviceBackupAndRecoveryViewModel>
    {
        #region Constructors

        public DeviceBackupAndRecoveryPage()
        {
            InitializeComponent();

            PageUnloadAnimation = PageAnimation.SlideAndFadeOutToRight;
        }

        /// <summary>
        /// Passing null makes the base page create a new view model.
        /// </summary>
        public DeviceBackupAndRecoveryPage(DeviceBackupAndRecoveryViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();

            PageUnloadAnimation = PageAnimation.SlideAndFadeOutToRight;
        }

        #endregion Constructors
    }
}
