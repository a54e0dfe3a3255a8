using System.Windows;
using System.Windows.Controls;
using PackageAssistant.ViewModels.Pages;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for NoDevicesPage.xaml
    /// </summary>
    public partial class NoDevicesPage : BasePage<NoDevicesPageViewModel>
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="NoDevicesPage"/> class.
        /// </summary>
        public NoDevicesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="NoDevicesPage"/> class.
        /// </summary>
        public NoDevicesPage(NoDevicesPageViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        #endregion
    }
}
