/*
 * Popup that saves the currently selected apks as a named local filter. It either creates a new
 * filter or overwrites one whose edit button was clicked. Edit mode is held in
 * _currentLocalApkFilter: an edit click sets it, and ClearView resets it when the popup closes.
 * The handler hooks replace the base ones rather than extending them, so this popup listens only
 * for edit clicks on local filters, not for ordinary filter clicks. As local filter lists change,
 * those edit-click subscriptions are moved from old filters to new ones.
 */
using System.Linq;
using System.Windows.Input;
using App;
using MVVMBase.Commands;
using PackageAssistant.DI;

namespace PackageAssistant.ViewModels.Controls
{
    public class PackageAdditionControlViewModel : PopupMarketControlViewModel
    {
        private LocalApkFilter _currentLocalApkFilter;
        private string _filterName;
        private bool _filterCreationError;
        
        /// <summary>
        /// State is cleared before the base close runs, which leaves the edited filter's apks
        /// unchecked and the name empty.
        /// </summary>
        protected override void CloseControl(object executeParam)
        {
            ClearView();
            base.CloseControl(executeParam);
        }
        
        private void HandleApkFilterEditClickedEvent(object sender, System.EventArgs args)
        {
            // If the sender is not a LocalApkFilter, this is null and the next line throws.
            _currentLocalApkFilter = sender as LocalApkFilter;
            FilterName = _currentLocalApkFilter.Name;
            // The base OpenControl clears this class's handler hooks and schedules creation of the
            // market control.
            OpenControl(null);
        }

        private void HandleLocalFiltersChangedEvent(object sender, LocalFiltersChangedEventArgs args)
        {
            // Either list may be null; a null list is skipped.
            if (args.OldFilters != null)
            {
                foreach (var oldFilter in args.OldFilters)
                {
                    oldFilter.EditFilterWasClicked -= HandleApkFilterEditClickedEvent;
                }
            }
            
            if (args.NewFilters != null)
            {
                foreach (var newFilter in args.NewFilters)
                {
                    newFilter.EditFilterWasClicked += HandleApkFilterEditClickedEvent;
                }
            }
        }

        private void ClearView()
        {
            if (_currentLocalApkFilter != null)
            {
                // Only the filter being edited has its apks unchecked, and edit mode then ends.
                _currentLocalApkFilter.Apks.ForEach(apk => apk.IsChecked = false);
                _currentLocalApkFilter = null;
            }

            FilterName = string.Empty;
            FilterCreationError = false;
        }
        
        private void CreateNewLocalPackage(object executeParam)
        {
            // An empty name raises the error flag and keeps the popup open.
            if (string.IsNullOrEmpty(FilterName))
            {
                FilterCreationError = true;
                return;
            }

            if (_currentLocalApkFilter == null)
            {
                // A new filter is made from a list snapshot of the apks selected right now.
                _filtersManager.AddNewLocalFilter(new LocalApkFilter(ServiceLocator.ApkManager.GetAllSelectedApks().ToList(), false, false, FilterName));
            }
            else
            {
                // In edit mode the existing filter is changed in place and then saved through the
                // manager.
                _currentLocalApkFilter.Name = FilterName;
                _currentLocalApkFilter.Apks = ServiceLocator.ApkManager.GetAllSelectedApks().ToList();
                _filtersManager.SaveLocalFiltersInAnotherThread();
            }

            // Closing runs ClearView, so the next open starts in create mode.
            CloseControl(null);
        }
        
        public PackageAdditionControlViewModel() : base (false)
        {
            // The error flag is already false here, so only FilterName raises a change.
            ClearView();
            CreateNewLocalPackageCommand = new MvvmCommand(CreateNewLocalPackage);
        }

        public ICommand CreateNewLocalPackageCommand { get; }
        
        public string FilterName
        {
            get => _filterName;
            set
            {
                _filterName = value;
                OnPropertyChanged(nameof(FilterName));
            }
        }
        
        public bool FilterCreationError
        {
            get => _filterCreationError;
            set
            {
                // A change is raised only when the value really differs.
                if (_filterCreationError != value)
                {
                    _filterCreationError = value;
                    OnPropertyChanged(nameof(FilterCreationError));
                }
            }
        }

        /// <summary>
        /// The base is not called, so the global and local click subscriptions from the base are
        /// not made for this popup.
        /// </summary>
        public override void SetFilterHendlers()
        {
            _filtersManager.SetEditClickHendlersForLocalFilters(HandleApkFilterEditClickedEvent);
            _filtersManager.LocalFiltersChangedEvent += HandleLocalFiltersChangedEvent;
        }
        
        public override void ClearFilterHendlers()
        {
            _filtersManager.ClearEditClickHendlersForLocalFilters(HandleApkFilterEditClickedEvent);
            _filtersManager.LocalFiltersChangedEvent -= HandleLocalFiltersChangedEvent;
        }
    }
}
