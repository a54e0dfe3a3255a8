using System;
using System.Collections.Generic;
using App;
using PackageAssistant.Api.Models;

namespace PackageAssistant.DI.Interfaces
{
    public interface IMarketingManager
    {
        event EventHandler OffersChangedEvent;
        IReadOnlyCollection<MarketingOfferViewModel2> GetMarketingOffers();
        void SetMarketingOffers(List<MarketingOfferViewModel2> marketingOffers);
        void SetMarketingOfferPrefs(OfferPrefsApiModel offerPrefsApiModel);
        string GetCurrencyById(long id);
        Dictionary<string, double> GetAccessibleRewards();
        System.Threading.Tasks.Task LetDictionariesAsync();
        List<MarketingOfferViewModel2> GetExistingOffers();
        List<MarketingOfferViewModel2> GetPublicOffers();
        List<MarketingOfferViewModel2> GetFullAccessOffers();
        void SetOffersAndRewardsFromList(List<MarketingOfferViewModel2> marketingOffers);
    }
}
