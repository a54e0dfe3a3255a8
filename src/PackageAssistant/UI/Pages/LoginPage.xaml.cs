using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using App;
using PackageAssistant.ViewModels.Pages;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : BasePage<LoginViewModel>, IPasswordInput
    {
        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="LoginPage"/> class.
        /// </summary>
        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="LoginPage"/> class.
        /// </summary>
        public LoginPage(LoginViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        #endregion

        #region IPasswordInput Members

        /// <summary>
        /// Gets the secure string that represents the user entered password.
        /// </summary>
        public SecureString SecurePassword { get { return PasswordText.SecurePassword; } }

        /// <summary>
        /// Clears the password displayed on the UI.
        /// </summary>
        public void ClearPassword() { PasswordText.Clear(); }

        #endregion

        #region Events

        private void EmailTextBox_KeyDown(object sender, KeyEventArgs e) 
        { 
            if (e.Key == Key.Return) PasswordText.Focus(); 
        }

        #endregion
    }
}
