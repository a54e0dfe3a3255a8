using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using App;
using MVVMBase;
using MVVMBase.Commands;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;

namespace PackageAssistant.ViewModels.Pages
{
    // ViewModel for changing the user's account password
    public class ChangePasswordViewModel : PackageAssistantBaseViewModel
    {
        readonly ICloudStorageManager _cloudStorageManager;
        readonly ApplicationViewModel _applicationViewModel;

        void ShowErrorMessage(string message)
        {
            MessageIconFontColor = Brushes.Red;
            MessageText = message;
        }

        void ShowInfoMessage(string message)
        {
            MessageIconFontColor = Brushes.Yellow;
            MessageText = message;
        }

        // Constructor
        public ChangePasswordViewModel()
        {
            // get the required objects
            _cloudStorageManager = ServiceLocator.CloudStorageManager;
            _applicationViewModel = ServiceLocator.MainApplicationViewModel;
            MessageText = string.Empty;
            MessageIconFontColor = Brushes.Yellow;
            ChangePasswordCommand = new MvvmCommand(ChangePasswordAsync);
        }

        /* commands */

        public ICommand ChangePasswordCommand { get; }

        /* public get, private set properties */

        [DependsOnProperty(nameof(MessageText))]
        public Brush MessageIconFontColor { get; private set; }

        /* public get, private set properties with OnPropertyChanged */

        public string MessageText
        {
            get => GetValue<string>();
            private set => SetValue(value);
        }

        [DependsOnProperty(nameof(MessageText))]
        public bool MessageIsVisible => !string.IsNullOrEmpty(MessageText);

        /* public properties with OnPropertyChanged*/

        public bool ChangePasswordIsRunning
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        // async command to change password
        public async Task ChangePasswordAsync(object executeParam)
        {
            await RunCommandAsync(() => ChangePasswordIsRunning, async () =>
            {
                var changePasswordBundle = executeParam as PasswordChangeRequest;

                // check if passwords fields are not empty
                if (!changePasswordBundle.PasswordsNotEmpty)
                    ShowErrorMessage(Localization.EmptyError);

                // check if passwords fields has the same value
                else if (!changePasswordBundle.PasswordsAreEquals)
                {
                    ShowErrorMessage(Localization.PasswordAreNotEqualMessage);
                }
                else
                {
                    // check the change password request
                    if ((await _cloudStorageManager.ChangePasswordAsync(PasswordUtilities.ToUnsecureString(changePasswordBundle.FirstSecurePassword)))
                        .Item1)
                    {
                        // go to the start page and log in again after a successful password change
                        _applicationViewModel.GoToPage(ApplicationPage.NoDevices);
                        await _applicationViewModel.LoginAsync();
                    }
                    else
                        // show error message on failed password change
                        ShowErrorMessage(Localization.Error);
                }
            });
        }
    }
}
