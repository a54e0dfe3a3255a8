using PackageAssistant.ViewModels.Windows;
using System.Windows;

namespace PackageAssistant.UI.Windows
{
    /// <summary>
    /// Interaction logic for InformationWindow.xaml
    /// </summary>
    public partial class InformationWindow : Window
    {
        private InformationWindowViewModel mViewModel;

        /// <summary>
        /// Setting the view model also makes it the window's DataContext.
        /// </summary>
        public InformationWindowViewModel ViewModel
        {
            get => mViewModel;
            set
            {
                mViewModel = value;
                DataContext = mViewModel;
            }
        }

        public InformationWindow()
        {
            InitializeComponent();
        }
    }
}
