/*
 * Marketing offers page bound to a DeviceMarketingOffersViewModel. Both constructors load the XAML
 * and set a slide-and-fade-right unload animation.
 */
using PackageAssistant.Animations;
using PackageAssistant.ViewModels.Pages;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for DeviceMarketingOffersPage.xaml
    /// </summary>
    public partial class DeviceMarketingOffersPage : BasePage<DeviceMarketingOffersViewModel>
    {
        #region Constructors

        public DeviceMarketingOffersPage()
        {
            InitializeComponent();

            PageUnloadAnimation = PageAnimation.SlideAndFadeOutToRight;
        }

        /// <summary>
        /// Passing null makes the base page create a new view model.
        /// </summary>
        public DeviceMarketingOffersPage(DeviceMarketingOffersViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();

            PageUnloadAnimation = PageAnimation.SlideAndFadeOutToRight;
        }

        #endregion Constructors
    }
}
