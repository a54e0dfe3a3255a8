/*
 * View model for the page shown when no device is connected. It owns three child view models: a
 * market popup, a package-addition popup and a marketing-offers page. It subscribes to their
 * visibility events to refresh the computed IsMainContentVisible and IsConnectDeviceVisible
 * values, and to swap the market popup's filter handlers. Help commands open video URLs through
 * the shell or show an image information box. The marketing-offers page and the loans page are
 * toggled so that at most one is open, and each is gated by a global setting. Dispose releases the
 * three children.
 */
using App;
using MVVMBase;
using MVVMBase.Commands;
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Controls.Information;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Pages
{
    public class NoDevicesPageViewModel : PackageAssistantBaseViewModel
    {
        public PopupMarketControlViewModel PopupMarketControlViewModel { get; }
        public PackageAdditionControlViewModel PackageAdditionControlViewModel { get; }
        public DeviceMarketingOffersViewModel DeviceMarketingOffersViewModel { get; }

        /// <summary>
        /// UseShellExecute must be true for a URL to open in the default handler. Without it,
        /// Process.Start tries to run the URL as an executable.
        /// </summary>
        private void EnableUSBDebugHelp(object executeParam) => Process.Start(new ProcessStartInfo(VideoLinks.GetIntroVideoUrl()) { UseShellExecute = true });
            
        
        private void EnableMTPHelp(object executeParam) => Process.Start(new ProcessStartInfo(VideoLinks.GetSetupVideoUrl()) { UseShellExecute = true });
            

        /// <summary>
        /// Builds a fixed 800 by 300 image box titled with the application name, and awaits the UI
        /// manager until the box is handled.
        /// </summary>
        private async Task AllowUSBDebugingHelp(object executeParam) 
        {
            var uiManager = ServiceLocator.UIManager;
            var informationBox = new InformationBoxViewModel
            {
                Title = Localization.AppName,
                ImagePath = "/Resources/Images/EnableUSBDebuging/AllowUSBDebuging_EN.jpg",
                ImageHeight = 300,
                ImageWidth = 800
            };
            await uiManager.ShowInformationBox(informationBox);
        }

        /// <summary>
        /// While the package-addition popup is open, the market popup's filter handlers are
        /// removed. They are attached again when it closes.
        /// </summary>
        private void HandleChangeVisibleAdditPackageControl(object obj, VisibilityEventArgs args)
        {
            if (args.IsVisible)
            {
                PopupMarketControlViewModel.ClearFilterHendlers();
            }
            else 
            {
                PopupMarketControlViewModel.SetFilterHendlers();
            }            
        }

        /// <summary>
        /// IsMainContentVisible is computed and has no notification of its own, so this handler
        /// raises its change after a 100 ms delay whenever either popup opens or closes.
        /// </summary>
        private async void HandleControlVisibilityChanging(object obj, VisibilityEventArgs args)
        {
            await Task.Delay(100);
            OnPropertyChanged(nameof(IsMainContentVisible));
        }
        /// <summary>
        /// Same pattern as above for IsConnectDeviceVisible, driven by the marketing-offers page.
        /// </summary>
        private async void HandlePageVisibilityChanging(object obj, VisibilityEventArgs args)
        {
            await Task.Delay(100);
            OnPropertyChanged(nameof(IsConnectDeviceVisible));
        }

        public NoDevicesPageViewModel()
        {
            PopupMarketControlViewModel = new PopupMarketControlViewModel(false);
            PackageAdditionControlViewModel = new PackageAdditionControlViewModel();
            DeviceMarketingOffersViewModel = new DeviceMarketingOffersViewModel();

            // Two handlers are attached to this event, and they run in this order: the filter swap
            // first, then the delayed notification.
            PackageAdditionControlViewModel.ChangeControlVisible += HandleChangeVisibleAdditPackageControl;

            PackageAdditionControlViewModel.ChangeControlVisible += HandleControlVisibilityChanging;
            PopupMarketControlViewModel.ChangeControlVisible += HandleControlVisibilityChanging;
            DeviceMarketingOffersViewModel.ChangePageVisible += HandlePageVisibilityChanging;

            // Both popups start with filter handlers attached, matching their initial closed
            // state.
            PopupMarketControlViewModel.SetFilterHendlers();
            PackageAdditionControlViewModel.SetFilterHendlers();

            AllowUSBDebugingHelpCommand = new MvvmCommand(AllowUSBDebugingHelp);
            EnableMTPHelpCommand = new MvvmCommand(EnableMTPHelp);
            EnableUSBDebugHelpCommand = new MvvmCommand(EnableUSBDebugHelp);
            OpenOrCloseMarketingOffersPageCommand = new MvvmCommand(OpenOrCloseMarketingOffersPage);
            OpenOrCloseLoansPageCommand = new MvvmCommand(OpenOrCloseLoansPage);
        }

        public ICommand AllowUSBDebugingHelpCommand { get; }
        public ICommand EnableMTPHelpCommand { get; }
        public ICommand EnableUSBDebugHelpCommand { get; }
        public ICommand OpenOrCloseMarketingOffersPageCommand { get; set; }
        public ICommand OpenOrCloseLoansPageCommand { get; set; }

        
        
        
        /// <summary>
        /// The page is flipped first, then checked against the setting. If offers are not allowed,
        /// the admin dialog is waited on synchronously, blocking the calling thread, and the page
        /// is forced closed whatever the dialog returns. For example, closed→open with offers
        /// disallowed ends closed. Closed→open with offers allowed ends open and also closes the
        /// loans page.
        /// </summary>
        public void OpenOrCloseMarketingOffersPage(object executeParam)
        {
            DeviceMarketingOffersViewModel.PageVisible = !DeviceMarketingOffersViewModel.PageVisible;            
            if (!ServiceLocator.SettingManager.GlobalSettings.AllowMarketingOffers)
            {
                DialogPresenter.ShowAdminAccess().Wait();                
                DeviceMarketingOffersViewModel.PageVisible = false;
            }
            if (DeviceMarketingOffersViewModel.PageVisible)
            {
                LoansPageVisible = false;
            }
        }
        /// <summary>
        /// Mirrors the method above for the loans page, using AllowLoans, and closes the
        /// marketing-offers page when loans end up open.
        /// </summary>
        public void OpenOrCloseLoansPage(object executeParam)
        {
            LoansPageVisible = !LoansPageVisible;
            if (!ServiceLocator.SettingManager.GlobalSettings.AllowLoans)
            {
                DialogPresenter.ShowAdminAccess().Wait();
                LoansPageVisible = false;
            }
            if (LoansPageVisible)
            {
                DeviceMarketingOffersViewModel.PageVisible = false;
            }
        }
        /// <summary>
        /// Main content shows only when neither popup is open.
        /// </summary>
        public bool IsMainContentVisible => !PopupMarketControlViewModel.ControlVisible && !PackageAdditionControlViewModel.ControlVisible;

        public bool IsConnectDeviceVisible => !DeviceMarketingOffersViewModel.PageVisible;

        public bool LoansPageVisible
        {
            get => GetValue<bool>();
            private set => SetValue(value);
        }

        /// <summary>
        /// The filter-switching handler is detached before the three children are disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            PackageAdditionControlViewModel.ChangeControlVisible -= HandleChangeVisibleAdditPackageControl;
            PackageAdditionControlViewModel.Dispose();
            PopupMarketControlViewModel.Dispose();
            DeviceMarketingOffersViewModel.Dispose();
        }
    }
}
