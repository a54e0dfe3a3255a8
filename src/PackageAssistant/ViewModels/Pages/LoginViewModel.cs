/*
 * Login page view model. The email comes from a bound property and the password from the command
 * parameter. Both are passed to the cloud storage manager's login. On failure it shows a red error
 * text. On success it routes to the change-password, device or no-devices page and then runs the
 * application-level login. The message colour and visibility follow MessageText, so each message
 * sets the colour and then the text.
 */
using App;
using MVVMBase;
using MVVMBase.Commands;
using PackageAssistant.Api.Models;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PackageAssistant.ViewModels.Pages
{
    public class LoginViewModel : PackageAssistantBaseViewModel 
    {
        private readonly ICloudStorageManager _cloudStorageManager;
        private readonly ApplicationViewModel _applicationViewModel;

        private void ShowErrorMessage(string message)
        {
            // The colour is assigned before MessageText because the colour property raises no
            // notification of its own and is marked as depending on MessageText.
            MessageIconFontColor = Brushes.Red;
            MessageText = message;
        }
        private void ShowInfoMessage(string message)
        {
            MessageIconFontColor = Brushes.Yellow;
            MessageText = message;
        }

        public LoginViewModel()
        {
            _cloudStorageManager = ServiceLocator.CloudStorageManager;
            _applicationViewModel = ServiceLocator.MainApplicationViewModel;

            // Empty text keeps MessageIsVisible false until a message is shown.
            MessageText = string.Empty;
            MessageIconFontColor = Brushes.Yellow;

            LoginCommand = new MvvmCommand(LoginAsync);
            RecoverPasswordCommand = new MvvmCommand(RecoverPassword);
        }

        public ICommand LoginCommand { get; }
        public ICommand RecoverPasswordCommand { get; }

        [DependsOnProperty(nameof(MessageText))]
        public Brush MessageIconFontColor { get; private set; }
        public string MessageText
        {
            get => GetValue<string>();
            private set => SetValue(value);
        }
        [DependsOnProperty(nameof(MessageText))]
        public bool MessageIsVisible
        {
            get => !string.IsNullOrEmpty(MessageText);
        }
        public string Email { get; set; }

        public bool LoginIsRunning
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public async Task LoginAsync(object executeParam)
        {
            // The whole login runs inside RunCommandAsync, with LoginIsRunning as its flag
            // expression.
            await RunCommandAsync(() => LoginIsRunning, async () =>
            {
                // The command parameter must implement IPasswordInput. Any other value makes the
                // as-cast yield null, and reading SecurePassword then throws.
                var login = await _cloudStorageManager.LoginAsync(new LoginCredentialsApiModel()
                {
                    Password = PasswordUtilities.ToUnsecureString((executeParam as IPasswordInput).SecurePassword),
                    UsernameOrEmail = Email
                });
                // Success is judged by the manager's UserIsAuthenticated flag, not by the returned
                // login object.
                if (!_cloudStorageManager.UserIsAuthenticated)
                {
                    ShowErrorMessage(Localization.AuthorizationError);
                }
                else
                {
                    // The change-password page is chosen only if the login result flag is set and
                    // a second server query also says a change is needed. Otherwise control falls
                    // through to normal routing.
                    if (login.IsNeedToCahngePassword)
                    {
                        if (await _cloudStorageManager.GetIsNeedToChangePasswordAsync())
                        {
                            _applicationViewModel.GoToPage(Data.Enums.ApplicationPage.ChangePassword, null);
                            // Returning here skips the device routing and the application-level
                            // login below.
                            return;
                        }
                    }
                    if (_applicationViewModel.HasAnyDevices)
                    {
                        // The device page opens on the first Android view model in the list.
                        _applicationViewModel.GoToPage(Data.Enums.ApplicationPage.Device, _applicationViewModel.AndroidViewModels.FirstOrDefault());
                    }
                    else
                    {
                        _applicationViewModel.GoToPage(Data.Enums.ApplicationPage.NoDevices, null);
                    }
                    // The application-level login runs after navigation has already happened, with
                    // both arguments false.
                    await _applicationViewModel.LoginAsync(false, false);
                }
            });
        }
        public void RecoverPassword(object executeParam)
        {
            _applicationViewModel.GoToPage(Data.Enums.ApplicationPage.RecoverPassword, null);
        }


    }
}
