using PackageAssistant.DI;
using PackageAssistant.UI.Base;

using App;

using Microsoft.Win32;

using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace PackageAssistant.UI.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for SettingsDialogUserControl.xaml
    /// </summary>
    public partial class SettingsDialogUserControl : BaseDialogUserControl, IPasswordInput, ISettingsPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsDialogUserControl"/> class.
        /// </summary>
        public SettingsDialogUserControl()
        {
            InitializeComponent();
        }

        public SecureString SecurePassword => Wifi_PasswordBox.SecurePassword; // Not null but empty

        public void ClearPassword() => Wifi_PasswordBox.Clear();

        public void SetPassword(string password)
        {
            Wifi_PasswordBox.Password = password;
        }
    }
}
