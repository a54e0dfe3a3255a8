/*
 * Keeps the active marketing offers and a map from currency id to lowercased currency name, and
 * reports reward totals per currency. LetDictionariesAsync fills both from cloud storage. If that
 * throws, it logs the exception and loads both from the local drive instead, then makes the
 * received offers active. Every change of the active offers raises OffersChangedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PackageAssistant.DI;
using PackageAssistant.Api.Models;
using PackageAssistant.DI.Interfaces;

namespace App{
    public class MarketingManager : IMarketingManager{
        /// <summary>
        /// The active offers, which SetMarketingOffers replaces or clears.
        /// </summary>
        private List<MarketingOffer> offers;
        /// <summary>
        /// Maps currency id to its lowercased name; GetAccessibleRewards walks the values.
        /// </summary>
        private Dictionary<long, string> currencies;

        public event EventHandler OffersChangedEvent;

        public MarketingManager(){
            offers = new List<MarketingOffer>();
            currencies = new Dictionary<long, string>();
        }

        public IReadOnlyCollection<MarketingOffer> GetMarketingOffers(){
            return offers.AsReadOnly();
        }

        /// <summary>
        /// A non-empty list is stored as the active list itself, while an empty one clears the
        /// current list; both raise OffersChangedEvent once.
        /// </summary>
        public void SetMarketingOffers(List<MarketingOffer> marketingOffers){
            if(marketingOffers.Count != 0){
                offers = marketingOffers;
                OffersChangedEvent?.Invoke(this, EventArgs.Empty);
            }else{
                offers.Clear();
                OffersChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A null currency list clears the map, and duplicate ids make ToDictionary throw.
        /// </summary>
        public void SetMarketingOfferPrefs(OfferPrefsApiModel offerPrefsApiModel){
            if(offerPrefsApiModel.currencies != null)
                currencies = offerPrefsApiModel.currencies.ToDictionary(currency => currency.Id, currency => currency.Name.ToLower());
            else
                currencies.Clear();
        }

        /// <summary>
        /// Offers as last received from the cloud or the local drive.
        /// </summary>
        private List<MarketingOffer> receivedOffers = new List<MarketingOffer>();

        // The currencies and the accepted offers from the server, or those kept from the last time.
        public async Task LetDictionariesAsync(){
            var cloudStorageManager = ServiceLocator.CloudStorageManager;
            var localDriveManager = ServiceLocator.LocalDriveManager;
            try{
                SetMarketingOfferPrefs(await cloudStorageManager.GetMarketingOfferPrefsAsync());
                receivedOffers = await cloudStorageManager.GetMarketingOffersAsync();
            }catch(Exception ex){
                ServiceLocator.LoggingManager.WriteLocal(new ExceptionDetails(ex, null, nameof(LetDictionariesAsync)), true);
                SetMarketingOfferPrefs(localDriveManager.LoadMarketingOfferPrefs());
                receivedOffers = localDriveManager.LoadMarketingOffers();
            }
            // Runs after either path, so the active offers become a copy of what was received.
            SetOffersAndRewardsFromList(GetFullAccessOffers());
        }

        public List<MarketingOffer> GetExistingOffers(){
            return offers.ToList();
        }

        public List<MarketingOffer> GetFullAccessOffers(){
            return receivedOffers.ToList();
        }

        public List<MarketingOffer> GetPublicOffers(){
            // Keeps received offers whose Uid matches no active offer; with A and B received and
            // only A active, the result is B.
            return receivedOffers.Where(received => offers.All(offer => offer.Uid != received.Uid)).ToList();
        }

        public void SetOffersAndRewardsFromList(List<MarketingOffer> marketingOffers){
            SetMarketingOffers(marketingOffers);
        }

        /// <summary>
        /// An unknown id gives null.
        /// </summary>
        public string GetCurrencyById(long id){
            return currencies.GetValueOrDefault(id);
        }

        public Dictionary<string, double> GetAccessibleRewards(){
            var result = new Dictionary<string, double>();
            
            foreach(string currency in currencies.Values){
                // Matching is exact, so an offer whose Currency is "Gold" is not summed under
                // "gold".
                double total = offers.Where(offer => offer.Currency.Equals(currency)).Select(offer => offer.Reward).Sum();
                // Zero totals are skipped; rewards 2.5 and 1.5 in "gold" give gold → 4.
                if(total != 0)
                    result.Add(currency, total);
            }

            return result;
        }
    }
}
