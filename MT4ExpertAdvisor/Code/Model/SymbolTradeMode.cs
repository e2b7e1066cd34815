/*
 * Values are set explicitly, so declaration order differs from the numbers; Disabled (0) excludes
 * a symbol elsewhere.
 */
namespace MT4ExpertAdvisor.Code.Model
{
    public enum SymbolTradeMode
    {
        Disabled = 0,
        LongOnly = 3
        , ShortOnly = 4,
        CloseOnly = 1,
        Full = 2
    }
}
