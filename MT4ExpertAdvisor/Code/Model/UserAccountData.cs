/*
 * Account snapshot: currency, leverage, a numeric trade mode and the balance.
 */
namespace MT4ExpertAdvisor.Code.Model
{
    public class UserAccountData
    {
        public string Currency { get; set; }
        public int Leverage { get; set; }
        public int TradeMode { get; set; }
        public decimal Balance { get; set; }
    }
}
