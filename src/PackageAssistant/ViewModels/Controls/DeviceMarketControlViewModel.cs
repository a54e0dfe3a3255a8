/*
 * Extends the popup market view model for one Android device. It lists that device's installed
 * packages with a case-insensitive label search and bulk check or uncheck, and it opens or closes
 * an installed-packages grid from a button on the market control. When the device has quick
 * install selected and the popup is hidden, clicking a filter installs that filter's apks straight
 * to the device instead of opening the popup. InstalledApks is recomputed on every read, so the
 * search commands and the device's change event only raise a property change for it. The device
 * event subscription made in the constructor is released in Dispose.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using App;
using MVVMBase.Commands;
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Pages;

namespace PackageAssistant.ViewModels.Controls
{
    public partial class DeviceMarketControlViewModel : PopupMarketControlViewModel
    {
        /// <summary>
        /// Backing field for InstalledGridIsOpened; the constructor sets it to false.
        /// </summary>
        private bool _installedGridIsOpened;
        
        public InstallApksViewModel InstallApksViewModel { get; }

        public InstallationPakagesResultViewModel InstallationPakagesResultViewModel { get; }
        
        public AndroidDevice CurrentDevice { get; }

        private void HandleOpenCloseInstalledApksGrid(object sender, System.EventArgs args)
        {
            InstalledGridIsOpened = !InstalledGridIsOpened;
        }

        protected override void HandleApkFilterClick(object sender, System.EventArgs args)
        {
            // This is the quick-install path, taken only while the popup is hidden. The sender is
            // cast to BaseApkFilter to get its apks. The install runs on the thread pool without
            // being awaited, and the early return skips the base handler, so the popup does not
            // open.
            if (CurrentDevice.QuickInstallSelected && ControlVisible == false)
            {
                Task.Run(() => CurrentDevice.InstallPackagesAsync(null, (sender as BaseApkFilter).Apks));
                return;
            }
                
            base.HandleApkFilterClick(sender, args);
        }

        protected override void InitMarketControl()
        {
            base.InitMarketControl();
            // This subscribes after the base has built a fresh MarketControlViewModel. The
            // subscription pairs with the removal in DestroyMarketControl, which has to run before
            // the base disposes the control and nulls it.
            MarketControlViewModel.InstalledApksClickButtonEvent += HandleOpenCloseInstalledApksGrid;
        }

        protected override void DestroyMarketControl()
        {
            MarketControlViewModel.InstalledApksClickButtonEvent -= HandleOpenCloseInstalledApksGrid;
            base.DestroyMarketControl();
        }

        private void InstalledApksWasChangedHandler(object sender, System.EventArgs args)
        {
            // No list is stored here; raising the change makes bindings read the InstalledApks
            // getter again, which applies the current search.
            OnPropertyChanged(nameof(InstalledApks));
        }
        
        private void SearchInstalledApks(object executeParam)
        {
            OnPropertyChanged(nameof(InstalledApks));
        }

        private void ClearSearchInstalledApks(object executeParam)
        {
            // The search text is emptied and announced so the bound box clears. The list is then
            // refreshed, so every installed package shows again.
            InstalledApksSearchString = string.Empty;
            OnPropertyChanged(nameof(InstalledApksSearchString));
            SearchInstalledApks(executeParam);
        }

        private void SelectAllInstalledApks(object executeParam)
        {
            // This iterates the current, possibly filtered, list, so only packages matching the
            // search get checked.
            foreach (var installedPackage in InstalledApks)
            {
                installedPackage.IsChecked = true;
            }
        }

        private void UnselectAllInstalledApks(object executeParam)
        {
            foreach (var installedPackage in InstalledApks)
            {
                installedPackage.IsChecked = false;
            }
        }

        /// <summary>
        /// Passing true to the base makes the market control show its installed-apks open/close
        /// button.
        /// </summary>
        public DeviceMarketControlViewModel(AndroidDevice device) : base(true)
        {
            _installedGridIsOpened = false;
            CurrentDevice = device;
            InstalledApksSearchString = string.Empty;
            InstallApksViewModel = new InstallApksViewModel();
            InstallationPakagesResultViewModel = new InstallationPakagesResultViewModel();
            CurrentDevice.InstalledApksWasChanged += InstalledApksWasChangedHandler;
            SearchInstalledApksCommand = new MvvmCommand(SearchInstalledApks);
            ClearSearchInstalledApksCommand = new MvvmCommand(ClearSearchInstalledApks);
            SelectAllInstalledApksCommand = new MvvmCommand(SelectAllInstalledApks);
            UnselectAllInstalledApksCommand = new MvvmCommand(UnselectAllInstalledApks);
        }
        
        public ICommand SearchInstalledApksCommand { get; }
        public ICommand ClearSearchInstalledApksCommand { get; }        
        public ICommand SelectAllInstalledApksCommand { get; set; }        
        public ICommand UnselectAllInstalledApksCommand { get; set; }
        /// <summary>
        /// Setting this raises no change on its own. The list follows a new value only after
        /// SearchInstalledApksCommand or another InstalledApks notification.
        /// </summary>
        public string InstalledApksSearchString { get; set; }
        public IReadOnlyCollection<InstalledPackage> InstalledApks
        {
            get
            {
                // Both sides are lowercased, so searching "Mail" matches the label "Gmail". A
                // search returns a new read-only list, while an empty search returns the device's
                // own collection.
                if (!string.IsNullOrEmpty(InstalledApksSearchString))
                {
                    return CurrentDevice.InstalledPackages
                        .Where(installedPackage => installedPackage.Label.ToLower().Contains(InstalledApksSearchString.ToLower())).ToList().AsReadOnly();
                }

                return CurrentDevice.InstalledPackages;
            }
        }
        
        public bool InstalledGridIsOpened
        {
            get => _installedGridIsOpened;
            set
            {
                _installedGridIsOpened = value;
                OnPropertyChanged(nameof(InstalledGridIsOpened));
            }
        }
        
        public override void Dispose()
        {
            base.Dispose();
            CurrentDevice.InstalledApksWasChanged -= InstalledApksWasChangedHandler;
        }
    }
}
