namespace PackageAssistant.ViewModels.Pages
{
    using PackageAssistant.ViewModels.Controls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PackageAssistant.DI.Interfaces;

    public class DeviceMarketingOffersViewModel : PackageAssistantBaseViewModel
    {
        private readonly IMarketingManager _marketingManager;
        private void HandleApksChangedEvent(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(MarketingOfferViewModels));
        }
        public DeviceMarketingOffersViewModel()
        {
            _marketingManager = DI.ServiceLocator.MarketingManager;
            _marketingManager.OffersChangedEvent += HandleApksChangedEvent;
        }

        public event EventHandler<App.VisibilityEventArgs> ChangePageVisible;

        public IReadOnlyCollection<MarketingOfferViewModel> MarketingOfferViewModels
        {
            get => ((IEnumerable<App.MarketingOffer>)_marketingManager
                .GetMarketingOffers())
                .Select(offer => new MarketingOfferViewModel(offer))
                .ToArray();

        }

        public bool PageVisible
        {
            get => GetValue<bool>();
            set
            {
                SetValue(value);
                ChangePageVisible?.Invoke(this, new App.VisibilityEventArgs(value));
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            _marketingManager.OffersChangedEvent -= HandleApksChangedEvent;
        }
    }
}
