/*
 * Declares storage of marketing offers and their preferences, with OffersChangedEvent. It also
 * covers currency lookup by a long id, accessible rewards as a Dictionary<string, double>, and
 * several filtered offer lists.
 */
using System;
using System.Collections.Generic;
using App;
using PackageAssistant.Api.Models;

namespace PackageAssistant.DI.Interfaces
{
    public interface IMarketingManager
    {
        event EventHandler OffersChangedEvent;
        IReadOnlyCollection<MarketingOffer> GetMarketingOffers();
        void SetMarketingOffers(List<MarketingOffer> marketingOffers);
        void SetMarketingOfferPrefs(OfferPrefsApiModel offerPrefsApiModel);
        string GetCurrencyById(long id);
        Dictionary<string, double> GetAccessibleRewards();
        System.Threading.Tasks.Task LetDictionariesAsync();
        List<MarketingOffer> GetExistingOffers();
        List<MarketingOffer> GetPublicOffers();
        List<MarketingOffer> GetFullAccessOffers();
        void SetOffersAndRewardsFromList(List<MarketingOffer> marketingOffers);
    }
}
