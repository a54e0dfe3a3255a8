/*
 * Declares awaitable entry points for opening every dialog and information window. Each member
 * returns a Task the caller can await, and most accept an optional view model that defaults to
 * null.
 */
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Controls.Dialogs;
using PackageAssistant.ViewModels.Controls.Information;
using System.Threading.Tasks;

namespace PackageAssistant.DI.Interfaces
{
    public interface IUIManager
    {
        Task ShowSettingsWindow(SettingsDialogViewModel viewModel = null);
        Task ShowUserWindow(UserDialogViewModel viewModel = null);
        Task ShowArchitecturesWindow(ArchitecturesDialogViewModel viewModel = null);
        Task ShowTotalStatsWindow(TotalStatsViewModel viewModel = null);
        Task ShowGeoActivityStatsWindow(GeoActivityStatsViewModel viewModel = null);
        Task ShowGeoActivityQrWindow(GeoActivityQrViewModel viewModel = null);
        /// <summary>
        /// InformationBox, TextInformationBox, ImeiIsRequired and PhoneNumbers have no default, so
        /// every caller must pass a view model explicitly.
        /// </summary>
        Task ShowInformationBox(InformationBoxViewModel viewModel);
        Task ShowTextInformationBox(TextInformationBoxViewModel viewModel);
        Task ShowPAInformationWindow(PAInformationViewModel viewModel = null);
        /// <summary>
        /// Takes an Apk instead of a view model type, though the parameter is still named viewModel
        /// and defaults to null.
        /// </summary>
        Task ShowApkInformationWindow(Apk viewModel = null);
        Task ShowYesOrNoInformationWindow(YesOrNoControlViewModel viewModel = null);
        Task ShowErrorDialogInformationWindow(ErrorDialogControlViewModel viewModel = null);
        Task ShowEarnMoneyInformationWindow(EarnMoneyViewModel viewModel = null);
        Task ShowSupportWindow(SupportDialogViewModel viewModel = null);
        Task ShowImeiIsRequiredWindow(ImeiIsRequiredViewModel viewModel);
        Task ShowPhoneNumbersWindow(PhoneNumbersViewModel viewModel);
        /// <summary>
        /// Takes no argument and is the only member carrying the Async suffix.
        /// </summary>
        Task ShowMinuteOfSilenceInfoBoxAsync();
        Task ShowMessageBox(string message);
    }
}
