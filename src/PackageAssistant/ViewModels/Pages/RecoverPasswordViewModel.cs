/*
 * Password recovery page view model. An empty email is rejected locally. Otherwise the cloud
 * storage manager is asked to recover the password, and the result is shown as a red error or a
 * green info text. A separate command navigates back to the login page.
 */
using MVVMBase;
using MVVMBase.Commands;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PackageAssistant.ViewModels.Pages
{
    public class RecoverPasswordViewModel : PackageAssistantBaseViewModel 
    {
        private readonly ICloudStorageManager _cloudStorageManager;
        private readonly ApplicationViewModel _applicationViewModel;

        private void ShowErrorMessage(string message)
        {
            MessageIconFontColor = Brushes.Red;
            MessageText = message;
        }
        private void ShowInfoMessage(string message)
        {
            // Green here marks a successful request, unlike the login page's yellow info colour.
            MessageIconFontColor = Brushes.Green;
            MessageText = message;
        }

        public RecoverPasswordViewModel()
        {
            _cloudStorageManager = ServiceLocator.CloudStorageManager;
            _applicationViewModel = ServiceLocator.MainApplicationViewModel;

            MessageText = string.Empty;
            // Yellow is only the starting colour. Nothing shows until MessageText is set, and
            // every message sets its own colour first.
            MessageIconFontColor = Brushes.Yellow;

            RecoverPasswordCommand = new MvvmCommand(RecoverPasswordAsync);

            BackToLoginPageCommand = new MvvmCommand(BackToLoginPage);
        }

        public ICommand RecoverPasswordCommand { get; }
        public ICommand BackToLoginPageCommand { get; }
        public string Email { get; set; }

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

        public bool RecoverPasswordIsRunning
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public async Task RecoverPasswordAsync(object executeParam)
        {
            // Null or empty email stops here, before the busy flag is touched. Whitespace-only
            // input passes this check and goes to the server.
            if (string.IsNullOrEmpty(Email))
            {
                ShowErrorMessage(Localization.EmptyError);
                return;
            }
            await RunCommandAsync(() => RecoverPasswordIsRunning, async () =>
            {
                // Only the boolean result is used, and it picks which message is shown.
                bool isRestored = await _cloudStorageManager.RecoverPasswordAsync(Email);
                if (!isRestored)
                {
                    ShowErrorMessage(Localization.Error);
                }
                else
                {
                    ShowInfoMessage(Localization.ChackYourEmail);
                }
            });            
        }
        /// <summary>
        /// Returns to the login page without clearing this page's message or email.
        /// </summary>
        public void BackToLoginPage(object executeParam)
        {
            _applicationViewModel.GoToPage(Data.Enums.ApplicationPage.Login, null);
        }

        
         
    }
}
