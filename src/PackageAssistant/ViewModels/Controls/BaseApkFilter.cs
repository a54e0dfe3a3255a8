/*
 * Represents a named group of Apk items that the user can pick as a filter, plus a local variant
 * that can be edited, deleted and saved. Each filter subscribes to every Apk's
 * IsSyncronizingChanged in its constructor and unsubscribes in Dispose, and it refreshes
 * HasSyncronizingApk and FilterDescription when any of them fires. A click goes through the shared
 * filters manager: all filters are unchecked, then this one is checked, and IWasClicked fires so
 * listeners can switch their view. LocalApkFilter is built from a PackageGroup and turned back
 * into one by package names, and it asks for confirmation before the manager deletes it.
 */
using App;
using MVVMBase.Commands;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Base;
using PackageAssistant.ViewModels.Controls.Information;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Controls
{
    public abstract class BaseApkFilter : TinyPackageAssistantBaseViewModel
    {
        protected readonly IFiltersManager _filterManager;
        private bool _isChecked;
        private string _name;
        private List<Apk> _apks;

        /// <summary>
        /// A change in any apk's sync state can change both whether a sync is running and the
        /// summary text, so both bound properties are refreshed; sender and args are not used.
        /// </summary>
        protected void HandleAnyApkIsSyncronizingChanged(object sender, EventArgs args)
        {
            OnPropertyChanged("HasSyncronizingApk");
            OnPropertyChanged("FilterDescription");
        }
        protected void HandleClickEvent(object executeParam)
        {
            // Unchecking through the manager first and setting IsChecked afterwards leaves this
            // filter checked even if the manager's uncheck also covers it; swapping the two steps
            // would undo the selection.
            _filterManager.UncheckAllFilters();
            IsChecked = true;
            IWasClicked?.Invoke(this, EventArgs.Empty);
        }
        protected override void ChangeLocalization(object obj, EventArgs args)
        {
            base.ChangeLocalization(obj, args);
            // The description contains the localized label for applications, so it must be rebuilt
            // when the language changes.
            OnPropertyChanged("FilterDescription");
        }

        public BaseApkFilter(List<Apk> apks, bool isFixed, bool isRequiredForChoice, string name)
        {
            // The manager comes from the service locator; the click, edit and delete handlers all
            // depend on it.
            _filterManager = ServiceLocator.FiltersManager;
            _isChecked = false;
            Apks = apks;
            IsFixed = isFixed;
            IsRequiredForChoice = isRequiredForChoice;
            Name = name;
            // Dispose unsubscribes from whatever list Apks holds at that time, so these
            // subscriptions are removed only if that is still the same list.
            foreach (Apk apk in Apks)
            {
                apk.IsSyncronizingChanged += HandleAnyApkIsSyncronizingChanged;
            }
            ClickCommand = new MvvmCommand(HandleClickEvent);
            // Default style key; subclasses can replace it through the protected setter.
            PackageStyle = "LocalPackageRoundButton";
        }

        public string PackageStyle { get; protected set; }

        public string Name 
        { 
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public List<Apk> Apks 
        {
            get { return _apks; }
            // Raises notifications for the two properties that are computed from the list.
            set { _apks = value; OnPropertyChanged("FilterDescription", "ApksCount"); }
        }
        public bool IsFixed { get; set; }
        public bool IsRequiredForChoice { get; set; }

        public event EventHandler<EventArgs> IWasClicked;

        /// <summary>
        /// Evaluated on every read: true if at least one apk is synchronizing, and false for an
        /// empty list.
        /// </summary>
        public bool HasSyncronizingApk => Apks.Any(apk => apk.IsSyncronizing);

        public string FilterDescription
        {
            get
            {
                // Placeholders are, in order, the total size, the apk count and the localized
                // applications label.
                string description = "{0} - {1} {2}";

                // Sums MaxFileSize over all apks and passes the total to the formatter with 1 as
                // its second argument; an empty list sums to 0.
                string size = ByteSizeFormatter.FormatBytesWithUnit(Apks.Select(apk => apk.MaxFileSize).Sum(), 1);
                object app = Localization.Applications;
                return string.Format(description, size, Apks.Count, app);
            }
        }
        public int ApksCount => Apks.Count;

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Notifying only on a real change avoids redundant events when the manager
                // unchecks filters that are already off.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged();
                }
            }
        }

        public ICommand ClickCommand { get; }

        public string GetName() => Name;

        /// <summary>
        /// Mirrors the constructor by removing the per-apk handlers from the list currently in
        /// Apks.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            foreach (Apk apk in Apks)
            {
                apk.IsSyncronizingChanged -= HandleAnyApkIsSyncronizingChanged;
            }
        }
    }

    public class LocalApkFilter : BaseApkFilter
    {
        /// <summary>
        /// Shows a confirmation window and awaits it; the manager deletes this filter only if Yes
        /// was clicked.
        /// </summary>
        private async System.Threading.Tasks.Task DeleteFilterAsync(object executeParam)
        {
            YesOrNoControlViewModel agreeOrCancelControlViewModel = new YesOrNoControlViewModel()
            {
                Title = string.Empty,
                Message = Localization.DeletePackageQuestion
            };
            await ServiceLocator.UIManager.ShowYesOrNoInformationWindow(agreeOrCancelControlViewModel);
            if (agreeOrCancelControlViewModel.YesButtonWasClicked)
            {
                _filterManager.DeleteLocalFilter(this);
            }
        }

        private void EditFilter(object executeParam)
        {
            _filterManager.UncheckAllFilters();
            IsChecked = true;
            // Every apk in the filter is checked, so the editor opens with the filter's current
            // contents selected; EditFilterWasClicked is invoked without a null check, so a
            // handler must be attached before this command runs.
            Apks.ForEach(apk => apk.IsChecked = true);
            EditFilterWasClicked.Invoke(this, EventArgs.Empty);
        }

        public LocalApkFilter(List<Apk> apks, bool isFixed, bool isRequiredForChoice, string name) :
            base(apks, isFixed, isRequiredForChoice, name)
        {
            DeleteFilterCommand = new MvvmCommand(DeleteFilterAsync);
            EditFilterCommand = new MvvmCommand(EditFilter);
        }

        /// <summary>
        /// Rebuilds a filter from a stored PackageGroup by having the apk manager look up apks by
        /// their package names.
        /// </summary>
        public LocalApkFilter(PackageGroup filterDto) :
            this(ServiceLocator.ApkManager.GetApksByPackageName(filterDto.PackageNames), filterDto.IsFixed, filterDto.IsRequiredForChoice, filterDto.Name)
        { }

        public ICommand DeleteFilterCommand { get; }
        public ICommand EditFilterCommand { get; }
        public event EventHandler<EventArgs> EditFilterWasClicked;

        /// <summary>
        /// Reverse of the PackageGroup constructor: stores the flags, the name and the package
        /// names of the current apks.
        /// </summary>
        public PackageGroup GetFilterDto()
        {
            return new PackageGroup() 
            { 
                IsFixed = IsFixed, 
                IsRequiredForChoice = IsRequiredForChoice, 
                Name = Name, 
                PackageNames = Apks.Select(apk => apk.PackageName).ToArray() 
            };
        }
    }
}
