/*
 * Account registration page bound to a DeviceGoogleRegistrationViewModel. Both constructors load
 * the XAML and set the page to slide and fade out to the right on unload.
 */
using PackageAssistant.Animations;
using PackageAssistant.ViewModels.Pages;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for DeviceGoogleRegistrationPage.xaml
    /// </summary>
    public partial class DeviceGoogleRegistrationPage : BasePage<DeviceGoogleRegistrationViewModel>
    {
        #region Constructors

        public DeviceGoogleRegistrationPage()
        {
            InitializeComponent();

            PageUnloadAnimation = PageAnimation.SlideAndFadeOutToRight;
        }

        /// <summary>
        /// Passing null makes the base page create a new view model.
        /// </summary>
        public DeviceGoogleRegistrationPage(DeviceGoogleRegistrationViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();

            PageUnloadAnimation = PageAnimation.SlideAndFadeOutToRight;
        }

        #endregion Constructors
    }
}
