/*
 * Backs the settings dialog: the constructor copies language, internet, packages-path and Wi-Fi
 * values from the setting manager's local settings into bindable properties, the commands edit
 * those copies, and SaveSettings writes them back and persists them. The Wi-Fi password is never
 * held in a property; it is pushed into the hosted settings page when CurrentControl is set and
 * read back from that control on save.
 */
using Microsoft.Win32;
using App;
using PackageAssistant.Api.Models;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Base;
using QRCoder;
using MVVMBase.Commands;
using Newtonsoft.Json;
using Plugin.Localization;
using SharpAdbClient;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;
using Task = System.Threading.Tasks.Task;
using System.Windows.Forms;

namespace PackageAssistant.ViewModels.Controls.Dialogs
{
    public partial class SettingsDialogViewModel : BaseDialogViewModel
    {
        private readonly ISettingManager _settingManager;
        private readonly ICloudStorageManager _cloudStorageManager;
        private readonly ILoggingManager _loggingManager;

        private System.Windows.Controls.UserControl _currentUserControl;

        public SettingsDialogViewModel()
        {
            Title = Localization.Settings;

            _settingManager = ServiceLocator.SettingManager;
            _cloudStorageManager = ServiceLocator.CloudStorageManager;
            _loggingManager = ServiceLocator.LoggingManager;

            // Shown as the capitalized native name of the current culture, the same form Languages
            // produces, so the picker can match it; SaveSettings passes this display text to
            // ConfigureNewLanguage.
            Language = StringExtensions.Capitalize(CrossLocalization.Current.CurrentCulture.NativeName);
            IsNeedConnectDeviceToInternet = _settingManager.LocalSettings.IsNeedConnectDeviceToInternet;
            CustomPackagesPath = _settingManager.LocalSettings.CustomPackagesPath;
            SelectedWifiType = _settingManager.LocalSettings.WiFiSettings.nTYPE;
            WifiSSID = _settingManager.LocalSettings.WiFiSettings.nSSID;

            SelectPackagesPathCommand = new MvvmCommand(SelectPackagesPath);
            RemovePackagesPathCommand = new MvvmCommand(RemovePackagesPath);
            SaveSettingsCommand = new MvvmCommand(SaveSettings);
            CloseWindowCommand = new MvvmCommand(CloseWindow);
        }

        #region Override

        /// <summary>
        /// Assigning a page that implements ISettingsPage seeds its password box with the stored
        /// Wi-Fi password; any other control is stored without that step.
        /// </summary>
        public override System.Windows.Controls.UserControl CurrentControl
        {
            set
            {
                _currentUserControl = value;
                (CurrentControl as ISettingsPage)?.SetPassword(_settingManager.LocalSettings.WiFiSettings.nPASS);
            }
            get => _currentUserControl;
        }

        #endregion

        #region Commands

        public ICommand SelectPackagesPathCommand { get; set; }
        public ICommand RemovePackagesPathCommand { get; set; }
        public ICommand SaveSettingsCommand { get; set; }
        public ICommand CloseWindowCommand { get; set; }

        #endregion

        #region Methods

		public void SelectPackagesPath(object executeParam)
		{
			// Only a TextBox parameter lets the folder dialog open; the box itself is not touched,
			// since the chosen folder goes through CustomPackagesPath.
			if (executeParam == null || !(executeParam is System.Windows.Controls.TextBox))
				return;

			FolderBrowserDialog fbd = new FolderBrowserDialog();
			DialogResult result = DialogResult.Cancel;

			// Shown through RunOnUiThread with this dialog's Window as owner.
			PackageAssistantBaseViewModel.RunOnUiThread(() => { result = fbd.ShowDialog(WindowHandleExtensions.ToWin32Window(Window)); });
			// A folder is taken only when the user chose OK and the path is non-empty and exists;
			// otherwise the current path is kept.
			if (result == DialogResult.OK && !string.IsNullOrEmpty(fbd.SelectedPath) && Directory.Exists(fbd.SelectedPath))
				CustomPackagesPath = fbd.SelectedPath;
        }

        public void RemovePackagesPath(object executeParam)
        {
            // Stores an empty string, which SaveSettings later hands to
            // ConfigureCustomPackagePath.
            CustomPackagesPath = string.Empty;
        }

        public void CloseWindow(object executeParam)
        {
            // Goes through the base CloseCommand without saving, so property edits never reach the
            // setting manager.
            CloseCommand.Execute(executeParam);
        }

        /// <summary>
        /// Each edited value is handed to the setting manager before SaveSettingsLocal so the
        /// persisted settings include it, and the window closes only afterwards. The password comes
        /// from CurrentControl as IPasswordInput; if the control is not one, null is passed to
        /// ToUnsecureString.
        /// </summary>
        public void SaveSettings(object executeParam)
        {
            _settingManager.ConfigureNewLanguage(Language);
            _settingManager.SetIsNeedConnectDeviceToInternet(IsNeedConnectDeviceToInternet);
            _settingManager.ConfigureCustomPackagePath(CustomPackagesPath);
            _settingManager.SetNewWifiSettings(new WiFiCredentials
            {
                nTYPE = SelectedWifiType,
                nSSID = WifiSSID,
                nPASS = PasswordUtilities.ToUnsecureString((CurrentControl as IPasswordInput)?.SecurePassword)
            });
            _settingManager.SaveSettingsLocal();
            CloseDialogWindow();
        }

        private void CloseDialogWindow()
        {
            Window?.Close();
        }

        #endregion

        #region Props

        public string Language { get; set; }
        /// <summary>
        /// Rebuilt from CrossLocalization on every read, in the same capitalized form as Language.
        /// </summary>
        public string[] Languages => CrossLocalization.Current.Languages.Select(s => StringExtensions.Capitalize(s.NativeName)).ToArray();

        public string CustomPackagesPath
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Read live from the global settings rather than copied, so it follows whatever the
        /// manager holds.
        /// </summary>
        public bool IsWiFiSettingsEnabled => _settingManager.GlobalSettings.AllowDevicesToConnectToWiFi;

        public bool IsNeedConnectDeviceToInternet
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public WiFiType SelectedWifiType
        {
            get => GetValue<WiFiType>();
            set => SetValue(value);
        }

        public string WifiSSID
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public bool IsPreparing
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public string MainProcessMassage
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        #endregion
    }
}
