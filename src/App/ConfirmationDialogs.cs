/*
 * Builds yes/no confirmation dialogs from localized strings and shows each one through the UI
 * manager. Each method awaits the show call and then returns the same view model, so the caller
 * reads the user's answer from it afterwards.
 */
namespace App
{
    using PackageAssistant.ViewModels.Controls.Information;
    using System.Threading.Tasks;
    public class ConfirmationDialogs
    {
        /// <summary>
        /// Gets dynamic API.
        /// </summary>
        private static dynamic Strings
        {
            get
            {
                // Each read makes a new wrapper around the current localization's dynamic object,
                // and members such as Message are resolved at run time, not compile time.
                return new Plugin.Localization.WrapLocalizationDynamicObject(Plugin.Localization.CrossLocalization.Current.Dynamic);
            }
        }
        public static async Task<YesOrNoControlViewModel> ConfirmCancelProcess()
        {
            var viewModel = new YesOrNoControlViewModel
            {
                Title = Strings.Message,
                Message = Strings.CancelProcessQuestion,
            };
            await PackageAssistant.DI.ServiceLocator.UIManager.ShowYesOrNoInformationWindow(viewModel);
            return viewModel;
        }
        public static async Task<YesOrNoControlViewModel> ConfirmUpdateAvailable(string version)
        {
            // Puts the version into the localized format string, then adds two line breaks so a
            // blank line separates the notice from the update question.
            string message = string.Format(Strings.UpdateToVersionIsAvailable, version)
                + System.Environment.NewLine
                + System.Environment.NewLine + Strings.UpdateNowQuestion;
            var viewModel = new YesOrNoControlViewModel
            {
                Title = Strings.Message,
                Message = message,
            };
            await PackageAssistant.DI.ServiceLocator.UIManager.ShowYesOrNoInformationWindow(viewModel);
            return viewModel;
        }
    }
}
