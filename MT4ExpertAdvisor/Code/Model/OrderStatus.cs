/*
 * Each order state has an explicit number from 0 to 16, so the values, not the declaration order,
 * define it; the Unknown members fill the gaps.
 */
namespace MT4ExpertAdvisor.Code.Model
{
    public enum OrderStatus
    {
        Draft = 0,
        Unknown1 = 1,
        Pending = 2,
        Unknown3 = 3,
        Cancelled = 4,
        ClosedProfit = 5,
        ClosedLoss = 6,
        ClosedFlat = 7,
        Unknown8 = 8,
        LiveTrade = 9,
        Unknown10 = 10,
        Unknown11 = 11,
        Expired = 12,
        SellStop = 13,
        SellLimit = 14,
        BuyStop = 15,
        BuyLimit = 16
    }
}
