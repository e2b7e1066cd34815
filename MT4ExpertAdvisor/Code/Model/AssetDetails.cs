/*
 * Plain data holder for one asset's trade setup: product, category and direction, buy and sell
 * phrases, order status and action, entry, stop, first buy and sell targets, and expiry.
 */
using System;

namespace MT4ExpertAdvisor.Code.Model
{
    public class AssetDetails
    {
        public string Product { get; set; }
        public string Category { get; set; }
        public string Direction { get; set; }
        public string[] BuyPhrase { get; set; }
        public string[] SellPhrase { get; set; }
        public OrderStatus Status { get; set; }
        public OrderAction Action { get; set; }
        public decimal Entry { get; set; }
        public decimal Stop { get; set; }
        public decimal BuyT1 { get; set; }
        public decimal SellT1 { get; set; }
        public DateTime Expiry { get; set; }
    }
}
