/*
 * Password change page that answers the PasswordChangeRequest members directly from its two
 * password boxes. Each value is read from the boxes at the moment it is requested rather than held
 * in fields.
 */
using App;
using PackageAssistant.ViewModels.Pages;
using System.Security;

namespace PackageAssistant.UI.Pages
{
    /// <summary>
    /// Interaction logic for ChangePasswordPage.xaml
    /// </summary>
    public partial class ChangePasswordPage : BasePage<ChangePasswordViewModel>, PasswordChangeRequest
    {
        #region Constructors

        public ChangePasswordPage()
        {
            InitializeComponent();
        }

        public ChangePasswordPage(ChangePasswordViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region PasswordBox

        public bool PasswordsAreEquals
        {
            get
            {
                // Uses an ordinal, case-sensitive comparison, so "abc" and "ABC" differ. Two empty
                // boxes count as equal, so PasswordsNotEmpty is needed to reject that case.
                return FirstPasswordBox.Password.Equals(SecondPasswordBox.Password);
            }
        }

        public bool PasswordsNotEmpty
        {
            get
            {
                // True only when both boxes hold at least one character.
                return FirstPasswordBox.SecurePassword.Length > 0 && SecondPasswordBox.SecurePassword.Length > 0;
            }
        }

        public SecureString FirstSecurePassword
        {
            get
            {
                return FirstPasswordBox.SecurePassword;
            }
        }

        #endregion PasswordBox
    }
}
