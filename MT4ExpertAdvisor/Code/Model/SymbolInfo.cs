/*
 * Per-symbol trading parameters: trade mode, price digits, tick size, volume minimum, maximum and
 * step, filling mode, minimum stop and take distances, base, profit and margin currencies,
 * contract size, description and a lot size kept as a string.
 */
namespace MT4ExpertAdvisor.Code.Model
{
    public class SymbolInfo
    {
        public string Symbol { get; set; }
        public SymbolTradeMode TradeMode { get; set; }
        public int Digits { get; set; }
        public decimal TradeTickSize { get; set; }
        public decimal VolumeMin { get; set; }
        public decimal VolumeMax { get; set; }
        public decimal VolumeStep { get; set; }
        public string Description { get; set; }
        public int FillingMode { get; set; }
        public decimal MinStopLevel { get; set; }
        public decimal MinTakeLevel { get; set; }
        public string CurrencyBase { get; set; }
        public string CurrencyProfit { get; set; }
        public string CurrencyMargin { get; set; }
        public decimal ContractSize { get; set; }
        public string LotSize { get; set; }
    }
}
