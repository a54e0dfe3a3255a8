/*
 * Shows one marketing offer and builds the redirect URL that is displayed as a QR code. When the
 * global setting for adding the IMEI is off, the constructor builds the URL once with an empty
 * IMEI, so the QR shows at once. When the setting is on, the URL stays empty until GenerateQr
 * accepts an IMEI of 15 characters. The IMEI can be typed or copied from a selected device, and
 * each Is…Visible flag is refreshed from the property named in its DependsOnProperty attribute.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using App;
using MVVMBase;
using MVVMBase.Commands;
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Pages;

namespace PackageAssistant.ViewModels.Controls
{
    public class MarketingOfferViewModel : PackageAssistantBaseViewModel
    {
        private readonly Regex _imeiRegexp;

        public MarketingOfferViewModel(MarketingOffer marketingOffer)
        {
            // Anchored with "+", so the pattern matches only strings made entirely of one or more
            // digits.
            _imeiRegexp = new Regex("^[0-9]+$");
            MarketingOffer = marketingOffer;

            if (ServiceLocator.SettingManager.GlobalSettings.AddImeiToMarketingOfferQr == false)
            {
                // An empty string is passed in the IMEI position of the URL.
                RedirectUrl = Endpoints.TradeCallRedirect(MarketingOffer.RetailerCallKey, ServiceLocator.SettingManager.LocalSettings.CurrentUser.SalesPointId, ServiceLocator.SettingManager.LocalSettings.CurrentUser.ServerId, "");
            }

            GenerateQrCommand = new MvvmCommand(GenerateQr);
        }

        public MvvmCommand GenerateQrCommand { get; set; }
        
        public MarketingOffer MarketingOffer { get; }

        public string RedirectUrl
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Imei
        {
            get => GetValue<string>();

            set
            {
                // A value with a non-digit, such as "12a", is dropped and the previous IMEI stays.
                // The empty string is allowed separately because the pattern needs at least one
                // digit.
                if (_imeiRegexp.IsMatch(value) || value.Equals(string.Empty))
                {
                    SetValue(value);
                }
            }
        }

        public string ImeiErrorMessage
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Each read asks for a new copy of the connected devices.
        /// </summary>
        public IReadOnlyCollection<AndroidDevice> Devices => ServiceLocator.MainApplicationViewModel.GetAllDevicesCopy();
        
        public AndroidDevice SelectedDevice
        {
            get => GetValue<AndroidDevice>();
            set
            {
                SetValue(value);
                // Copying the device IMEI goes through the Imei setter, so the same digit check
                // applies.
                if (value != null)
                    Imei = value.Imei;
            }
        }

        public bool IsQrWithImeiEnabled => ServiceLocator.SettingManager.GlobalSettings.AddImeiToMarketingOfferQr;

        [DependsOnProperty(nameof(Devices))]
        public bool IsDevicesComboBoxVisible => Devices.Count != 0;

        [DependsOnProperty(nameof(RedirectUrl))]
        public bool IsQrVisible => string.IsNullOrEmpty(RedirectUrl) == false;

        [DependsOnProperty(nameof(MarketingOffer))]
        public bool IsRewardValueVisible => MarketingOffer.Reward > 0;

        [DependsOnProperty(nameof(MarketingOffer))]
        public bool IsSpecialConditionVisible => string.IsNullOrEmpty(MarketingOffer.SpecialOffer) == false;

        private void GenerateQr(object executeParam)
        {
            // The pattern accepts any number of digits, so the length is checked here. With 14
            // digits, the error message is set and the URL is emptied, which makes IsQrVisible
            // false.
            if (string.IsNullOrEmpty(Imei) || Imei.Length != 15)
            {
                ImeiErrorMessage = Localization.ImeiMustBeFifteenDigitsLong;
                RedirectUrl = string.Empty;
                return;
            }

            ImeiErrorMessage = string.Empty;
            RedirectUrl = Endpoints.TradeCallRedirect(MarketingOffer.RetailerCallKey, ServiceLocator.SettingManager.LocalSettings.CurrentUser.SalesPointId, ServiceLocator.SettingManager.LocalSettings.CurrentUser.ServerId, Imei);
        }
    }
}
