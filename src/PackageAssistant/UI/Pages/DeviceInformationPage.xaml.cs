using System.Windows;
using System.Windows.Controls;
using PackageAssistant.Animations;
using PackageAssistant.ViewModels.Pages;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for DeviceInformationPage.xaml
    /// </summary>
    public partial class DeviceInformationPage : BasePage<AndroidDevice>
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="DeviceInformationPage"/> class.
        /// </summary>
        public DeviceInformationPage()
        {
            InitializeComponent();
            PageUnloadAnimation = PageAnimation.SlideAndFadeOutToRight;
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="DeviceInformationPage"/> class.
        /// </summary>
        public DeviceInformationPage(AndroidDevice viewModel) : base(viewModel)
        {
            InitializeComponent();
            PageUnloadAnimation = PageAnimation.SlideAndFadeOutToRight;
        }

        #endregion
    }
}
