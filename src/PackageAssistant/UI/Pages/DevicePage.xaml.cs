using System.Windows;
using System.Windows.Controls;
using PackageAssistant.ViewModels.Pages;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for DevicePage.xaml
    /// </summary>
    public partial class DevicePage : BasePage<AndroidDevice>
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="DevicePage"/> class.
        /// </summary>
        public DevicePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="DevicePage"/> class.
        /// </summary>
        public DevicePage(AndroidDevice viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        #endregion
    }
}
