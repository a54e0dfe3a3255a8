using PackageAssistant.ViewModels.Windows;
using System.Windows;

namespace PackageAssistant.UI.Windows
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : Window
    {
        private DialogWindowViewModel mViewModel;

        /// <summary>
        /// Setting the view model also makes it the window's DataContext.
        /// </summary>
        public DialogWindowViewModel ViewModel
        {
            get => mViewModel;
            set
            {
                mViewModel = value;
                DataContext = mViewModel;
            }
        }

        public DialogWindow()
        {
            InitializeComponent();
        }
    }
}
