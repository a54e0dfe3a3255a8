/*
 * Shows the current user's profile fields in a read-only dialog whose title is the localized User
 * text.
 */
using MVVMBase.Commands;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Base;
using Plugin.Localization;

namespace PackageAssistant.ViewModels.Controls.Dialogs
{
    public class UserDialogViewModel : BaseDialogViewModel
    {
        private readonly ISettingManager _settingsManager;

        public UserDialogViewModel()
        {
            Title = Localization.User;

            _settingsManager = ServiceLocator.SettingManager;
        }

        /// <summary>
        /// Each getter reads LocalSettings.CurrentUser afresh, so the values follow the manager's
        /// current user, but this class raises no change notification when that user is replaced.
        /// </summary>
        public string UserName => _settingsManager.LocalSettings.CurrentUser.UserName;
        public string Login => _settingsManager.LocalSettings.CurrentUser.Login;
        public string Email => _settingsManager.LocalSettings.CurrentUser.Email;

        public string CompanyName => _settingsManager.LocalSettings.CurrentUser.CompanyName;
        public string CityName => _settingsManager.LocalSettings.CurrentUser.CityName;
        public string CountryName => _settingsManager.LocalSettings.CurrentUser.CountryName;
        public string SalesPointName => _settingsManager.LocalSettings.CurrentUser.SalesPointName;
    }
}
