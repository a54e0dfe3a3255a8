/*
 * Builds localized error-dialog view models and shows each through the UI manager from the service
 * locator. Each method fills in a title, message text, a help link and, for some, a
 * culture-specific help image. It then awaits the dialog call. The data-transfer and preparation
 * variants return the model once that await completes.
 */
using PackageAssistant.DI;
using PackageAssistant.ViewModels;
using PackageAssistant.ViewModels.Controls.Information;
using Plugin.Localization;
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Media.Effects;

namespace App
{
    public class ErrorDialogBuilder
    {
        /// <summary>
        /// Wraps the current dynamic localization object again on each access, so text follows the
        /// current culture.
        /// </summary>
        private static dynamic Localized => new WrapLocalizationDynamicObject(CrossLocalization.Current.Dynamic);

        public static async Task<ErrorDialogControlViewModel> ShowDataTransferErrorAsync(string Error, bool InclideCantGaranteeSuccessfulDataTransferText = true)
        {
            // When the flag is false, the bottom message is an empty string.
            string MainMessage = InclideCantGaranteeSuccessfulDataTransferText ? Localized.CantGaranteeSuccessfulDataTransfer : string.Empty;

            var model = new ErrorDialogControlViewModel
            {
                Title = Localized.Error,
                MainMessage = $"{String.Format(Localized.DisableAppsVerificationError, Error).Replace(". ", "." + System.Environment.NewLine + System.Environment.NewLine)}{System.Environment.NewLine}{Localized.VerifyAppOverUSBPath}",
                HelpImagePath = AppPaths.GetPackageVerificationImagePath(CrossLocalization.Current.CurrentCulture.Name),
                ImageWidth = 400,
                ImageHeight = 200,
                HyperLinkUrl = VideoLinks.GetTroubleshootVideoUrl(),

                BottomMessage = MainMessage,
                WindowMaxWidth = 500
            };
            // The model is returned only after the dialog call's task completes.
            await ServiceLocator.UIManager.ShowErrorDialogInformationWindow(model);
            return model;
        }

        public static async Task<ErrorDialogControlViewModel> ShowPreparationErrorAsync(string PreparationFinishStatus)
        {
            var model = new ErrorDialogControlViewModel();
            model.Title = Localized.PreparationDeviceError;
            // The finish status is inserted into the localized template's format placeholder.
            model.MainMessage = String.Format(Localized.SurePhoneConfiguredCorectly, PreparationFinishStatus);
            model.HyperLinkUrl = VideoLinks.GetConnectVideoUrl();
            model.WindowMaxWidth = 400;

            model.BottomMessage = Localized.CantGaranteeSuccessfulDataTransfer;
           
            await ServiceLocator.UIManager.ShowErrorDialogInformationWindow(model);
            return model;
        }

        public static async Task ShowMiuiOptimizationErrorAsync(string Title)
        {
            var model = new ErrorDialogControlViewModel();
            model.Title = Title;
            model.MainMessage = $"{Localized.TurnOffMIUIOptimization}{Environment.NewLine}{Localized.MIUIOptimizationFlagPath}";
            model.HelpImagePath = AppPaths.GetMiuiOptimizationImagePath(CrossLocalization.Current.CurrentCulture.Name);
            model.ImageWidth = 450;
            model.ImageHeight = 600;
            model.HyperLinkUrl = VideoLinks.GetConnectVideoUrl();
            // Continue and cancel buttons are hidden. Unlike the other two methods, this one
            // returns no model.
            model.IsVisibleContinueOrCancelButtons = false;

            await ServiceLocator.UIManager.ShowErrorDialogInformationWindow(model);
        }
    }
}
