namespace App
{
    /// <summary>
    /// A marketing offer accepted by the retailer, as the market and the offers page show it.
    /// </summary>
    public class MarketingOffer
    {
        public string Id { get; set; }

        public long Uid { get; set; }

        public string RetailerCallKey { get; set; }

        public string Title { get; set; }

        public string AppLabel { get; set; }

        public string PartnerSiteUrl { get; set; }

        public string SpecialOffer { get; set; }

        public double Reward { get; set; }

        public string Currency { get; set; }

        public string IconPath { get; set; }
    }
}
