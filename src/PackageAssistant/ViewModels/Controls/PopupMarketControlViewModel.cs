/*
 * Base for popups that host a MarketControlViewModel. Its filter handlers have two states. While
 * the popup is closed, it listens for filter clicks, which open the popup, and for filter-list
 * changes, which move click subscriptions to the new filters. While the popup is open, those
 * handlers are cleared. Opening schedules creation of the market control 400 ms later, and only if
 * the popup is still visible, not disposed and has no control yet. Closing and Dispose destroy the
 * control. Subclasses adjust the behaviour through the virtual init, destroy, click and
 * handler-hook methods.
 */
using System;
using System.Threading.Tasks;
using App;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Base;

namespace PackageAssistant.ViewModels.Controls
{
    public class PopupMarketControlViewModel : TinyBasePopupViewModel
    {
        protected readonly IFiltersManager _filtersManager;
        private MarketControlViewModel _marketControlViewModel;
        private readonly bool _openCloseInstalledApksButtonVisible;
        /// <summary>
        /// Set in Dispose so a delayed open callback does not create a control afterwards.
        /// </summary>
        private bool _disposed;
        
        protected virtual void InitMarketControl()
        {
            // A new control is built on every open, with the installed-apks button visibility
            // fixed by the constructor.
            MarketControlViewModel = new MarketControlViewModel(_openCloseInstalledApksButtonVisible);
            MarketControlViewModel.HomeButtonClickEvent += HandleHomeButtonClick;
        }

        protected virtual void DestroyMarketControl()
        {
            // The field is nulled directly rather than through the property, so no change is
            // raised. The delayed-open and CloseControl checks then see that no control exists.
            _marketControlViewModel.HomeButtonClickEvent -= HandleHomeButtonClick;
            _marketControlViewModel.Dispose();
            _marketControlViewModel = null;
        }

        protected virtual void HandleApkFilterClick(object sender, EventArgs args)
        {
            OpenControl(sender);
        }

        private void HandleHomeButtonClick(object sender, EventArgs args)
        {
            CloseControl(sender);
        }
        
        protected override void OpenControl(object executeParam)
        {
            // If the popup is closed within 400 ms, ControlVisible is false and nothing is
            // created. If it reopens, the existing-control check stops a second one.
            Task.Delay(400).GetAwaiter().OnCompleted(() =>
            {
                if (ControlVisible && _marketControlViewModel == null && !_disposed)
                    InitMarketControl();
            });
            // Click handlers are removed while open, so filter clicks do not re-enter OpenControl.
            ClearFilterHendlers();
            base.OpenControl(executeParam);
        }

        protected override void CloseControl(object executeParam)
        {
            // Handlers are re-attached before closing so the next filter click opens the popup
            // again.
            SetFilterHendlers();
            if (_marketControlViewModel != null)
            {
                DestroyMarketControl();
            }
            base.CloseControl(executeParam);
        }
        
        private void HandleAnyFiltersChangedEvent(object sender, EventArgs args)
        {
            if (args is GlobalFiltersChangedEventArgs globalFiltersArgs)
            {
                foreach (var oldFilter in globalFiltersArgs.OldFilters)
                {
                    oldFilter.IWasClicked -= HandleApkFilterClick;
                }

                foreach (var newFilter in globalFiltersArgs.NewFilters)
                {
                    newFilter.IWasClicked += HandleApkFilterClick;
                }
            }
            else
            {
                // Change events of any other argument type are ignored. For local changes, a null
                // old or new list is skipped.
                if (!(args is LocalFiltersChangedEventArgs localFiltersArgs)) return;
                if (localFiltersArgs.OldFilters != null)
                {
                    foreach (var oldFilter in localFiltersArgs.OldFilters)
                    {
                        oldFilter.IWasClicked -= HandleApkFilterClick;
                    }
                }

                if (localFiltersArgs.NewFilters != null)
                {
                    foreach (var newFilter in localFiltersArgs.NewFilters)
                    {
                        newFilter.IWasClicked += HandleApkFilterClick;
                    }
                }
            }
        }

        public PopupMarketControlViewModel(bool openCloseButtonVisible)
        {
            _filtersManager = ServiceLocator.FiltersManager;
            _marketControlViewModel = null;
            _openCloseInstalledApksButtonVisible = openCloseButtonVisible;
        }
        
        public MarketControlViewModel MarketControlViewModel
        {
            get => _marketControlViewModel;
            set
            {
                _marketControlViewModel = value;
                OnPropertyChanged(nameof(MarketControlViewModel));
            }
        }

        public virtual void SetFilterHendlers()
        {
            _filtersManager.GlobalFiltersChangedEvent += HandleAnyFiltersChangedEvent;
            _filtersManager.LocalFiltersChangedEvent += HandleAnyFiltersChangedEvent;
            _filtersManager.SetClickHendlersForAll(HandleApkFilterClick);
        }

        public virtual void ClearFilterHendlers()
        {
            _filtersManager.ClearClickHendlersForAll(HandleApkFilterClick);
            _filtersManager.GlobalFiltersChangedEvent -= HandleAnyFiltersChangedEvent;
            _filtersManager.LocalFiltersChangedEvent -= HandleAnyFiltersChangedEvent;
        }

        public void CloseCurrentControlIfNeed()
        {
            // Closing only when visible avoids a second SetFilterHendlers call, which would
            // subscribe each handler twice.
            if (ControlVisible)
            {
                CloseControl(null);
            }
        }
        
        public override void Dispose()
        {
            base.Dispose();
            // The flag is set first so any pending delayed open does not create a control after
            // the handlers are cleared.
            _disposed = true;
            ClearFilterHendlers();

            if (_marketControlViewModel != null)
            {
                DestroyMarketControl();
            }
        }
    }
}
