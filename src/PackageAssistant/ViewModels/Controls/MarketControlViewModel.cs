/*
 * Backs the market screen, which shows either every apk or only the apks of the selected filter,
 * narrowed by a case-insensitive name search. Next to them are lists of global and local filters,
 * narrowed by a second search string. Filter clicks reach HandleApkFilterClick, which the
 * constructor attaches to all existing filters; the change handlers move it from old to new
 * filters when the manager replaces them. Most actions only change state and raise
 * PropertyChanged, so the bound lists are recomputed from the managers on their next read. Dispose
 * detaches every handler that the constructor attached.
 */
using App;
using MVVMBase.Commands;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Controls
{
    public partial class MarketControlViewModel : TinyPackageAssistantBaseViewModel
    {
        private readonly IFiltersManager _filtersManager;
        private readonly IApkManager _apkManager;

        /// <summary>
        /// Null means no filter is selected, and Apks then shows every apk.
        /// </summary>
        private BaseApkFilter _currentApkFilter;

        private string _filtersSearchString;
        private string _marketSearchString;

        private void HandleApkFilterClick(object sender, EventArgs args)
        {
            // The sender is the filter that raised IWasClicked on itself, and it becomes the
            // source of Apks.
            _currentApkFilter = (BaseApkFilter)sender;
            OnPropertyChanged("Apks", "CurrentFilterInfoString");
        }
        private void HandleGlobalFiltersChangedEvent(object sender, GlobalFiltersChangedEventArgs args)
        {
            // Moving the handler keeps clicks on replaced filters from changing the view and lets
            // clicks on new filters change it.
            foreach (GlobalApkFilter oldFilter in args.OldFilters)
            {
                oldFilter.IWasClicked -= HandleApkFilterClick;
            }
            foreach (GlobalApkFilter newFilter in args.NewFilters)
            {
                newFilter.IWasClicked += HandleApkFilterClick;
            }
            OnPropertyChanged("ApkFilters");
        }
        private void HandleLocalFiltersChangedEvent(object sender, LocalFiltersChangedEventArgs args)
        {
            // Here either list may be null, and a null list is skipped.
            args.OldFilters?.ForEach(oldFilter => oldFilter.IWasClicked -= HandleApkFilterClick);
            args.NewFilters?.ForEach(newFilter => newFilter.IWasClicked += HandleApkFilterClick);
            OnPropertyChanged("LocalApkFilters");
        }
        private void HandleApksChangedEvent(object sender, EventArgs args)
        {
            OnPropertyChanged("Apks", "CurrentFilterInfoString");
        }

        private void ShowAllApks(object executeParam)
        {
            _filtersManager.UncheckAllFilters();
            // Clearing the current filter makes Apks fall back to the manager's full list.
            _currentApkFilter = null;

            OnPropertyChanged("Apks", "CurrentFilterInfoString");
        }

        private void SelectAllMarket(object executeParam)
        {
            // Acts on the filtered and searched set that Apks currently exposes, not on every apk.
            foreach (Apk apk in Apks)
            {
                apk.IsChecked = true;
            }
        }
        private void UnselectAllMarket(object executeParam)
        {
            foreach (Apk apk in Apks)
            {
                apk.IsChecked = false;
            }
        }

        private void SearchMarket(object executeParam)
        {
            OnPropertyChanged("Apks", "CurrentFilterInfoString");
        }
        private void ClearSearchMarket(object executeParam)
        {
            // An empty search text returns Apks to the whole filter or the whole market.
            MarketSearchString = string.Empty;
            SearchMarket(executeParam);
        }
        private void SearchFilters(object executeParam)
        {
            OnPropertyChanged("ApkFilters", "LocalApkFilters");
        }
        private void ClearSearchFilters(object executeParam)
        {
            // An empty string makes both filter lists use their unsearched overloads.
            FiltersSearchString = string.Empty;
            SearchFilters(executeParam);
        }

        private void OpenCloseInstalledApksGrid(object executeParam)
        {
            InstalledApksClickButtonEvent?.Invoke(this, EventArgs.Empty);
        }
        private void CloseMarket(object executeParam)
        {
            HomeButtonClickEvent?.Invoke(this, EventArgs.Empty);
        }

        public MarketControlViewModel(bool openCloseInstalledApksButtonVisible)
        {
            _apkManager = ServiceLocator.ApkManager;
            _filtersManager = ServiceLocator.FiltersManager;
            _filtersManager.GlobalFiltersChangedEvent += HandleGlobalFiltersChangedEvent;
            _filtersManager.LocalFiltersChangedEvent += HandleLocalFiltersChangedEvent;
            _apkManager.ApksChangedEvent += HandleApksChangedEvent;
            // Attaches the click handler to the filters that already exist, before any change
            // event arrives.
            _filtersManager.SetClickHendlersForAll(HandleApkFilterClick);

            ShowAllApksCommand = new MvvmCommand(ShowAllApks);
            SearchMarketCommand = new MvvmCommand(SearchMarket);
            ClearSearchMarketCommand = new MvvmCommand(ClearSearchMarket);
            SelectAllMarketCommand = new MvvmCommand(SelectAllMarket);
            UnselectAllMarketCommand = new MvvmCommand(UnselectAllMarket);
            SearchFiltersCommand = new MvvmCommand(SearchFilters);
            ClearSearchFiltersCommand = new MvvmCommand(ClearSearchFilters);
            OpenCloseInstalledApksGridCommand = new MvvmCommand(OpenCloseInstalledApksGrid);
            CloseMarketCommand = new MvvmCommand(CloseMarket);

            // Starts from the manager's current filter, so the screen opens on the selection that
            // already exists.
            _currentApkFilter = _filtersManager.GetCurrentFilter();
            OpenCloseInstalledApksButtonVisible = openCloseInstalledApksButtonVisible;
            _filtersSearchString = string.Empty;
            _marketSearchString = string.Empty;
        }

        public ICommand ShowAllApksCommand { get; set; }
        public ICommand SearchMarketCommand { get; set; }
        public ICommand ClearSearchMarketCommand { get; set; }
        public ICommand SelectAllMarketCommand { get; set; }
        public ICommand UnselectAllMarketCommand { get; set; }
        public ICommand SearchFiltersCommand { get; set; }
        public ICommand ClearSearchFiltersCommand { get; set; }
        public ICommand OpenCloseInstalledApksGridCommand { get; set; }
        public ICommand CloseMarketCommand { get; set; }

        public event EventHandler HomeButtonClickEvent;
        public event EventHandler InstalledApksClickButtonEvent;

        public bool OpenCloseInstalledApksButtonVisible { get; }
        public string FiltersSearchString
        {
            get { return _filtersSearchString; }
            set
            {
                _filtersSearchString = value;
                OnPropertyChanged();
            }
        }
        public IReadOnlyCollection<GlobalApkFilter> ApkFilters
        {
            get
            {
                // A null or empty search string selects the overload without a search argument.
                if (!string.IsNullOrEmpty(FiltersSearchString))
                {
                    return _filtersManager.GetAllGlobalFilters(FiltersSearchString);
                }
                return _filtersManager.GetAllGlobalFilters();
            }
        }
        public IReadOnlyCollection<BaseApkFilter> LocalApkFilters
        {
            get
            {
                if (!string.IsNullOrEmpty(FiltersSearchString))
                {
                    return _filtersManager.GetAllLocalFilters(FiltersSearchString);
                }
                return _filtersManager.GetAllLocalFilters();
            }
        }
        public string CurrentFilterInfoString
        {
            get
            {
                if (_currentApkFilter is null) return string.Empty;
                // For example, a filter named Games shows "Games - " followed by its size and
                // count description.
                return _currentApkFilter.Name + " - " + _currentApkFilter.FilterDescription;
            }
        }
        public IReadOnlyCollection<Apk> Apks
        {
            get
            {
                // Uses the selected filter's own list wrapped as read-only, or all apks from the
                // manager when no filter is selected.
                IReadOnlyCollection<Apk> filtredApks = _currentApkFilter is null ? _apkManager.GetAllApks() : _currentApkFilter.Apks.AsReadOnly();
                if (!string.IsNullOrEmpty(MarketSearchString))
                    return filtredApks.Where(apk => apk.Name.IndexOf(MarketSearchString, StringComparison.OrdinalIgnoreCase) >= 0).ToList().AsReadOnly();
                else
                    return filtredApks;
            }
        }
        public string MarketSearchString
        {
            get { return _marketSearchString; }
            set
            {
                _marketSearchString = value;
                OnPropertyChanged();
                // Each assignment refreshes the apk list at once, without running the search
                // command.
                SearchMarket(null);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Detaches the click handler from all filters, undoing the constructor's
            // SetClickHendlersForAll.
            _filtersManager.ClearClickHendlersForAll(HandleApkFilterClick);
            _filtersManager.GlobalFiltersChangedEvent -= HandleGlobalFiltersChangedEvent;
            _filtersManager.LocalFiltersChangedEvent -= HandleLocalFiltersChangedEvent;
            _apkManager.ApksChangedEvent -= HandleApksChangedEvent;
        }
    }
}
