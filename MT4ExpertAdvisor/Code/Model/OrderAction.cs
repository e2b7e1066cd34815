/*
 * Order direction with two members; Buy is 0 and Sell is 1.
 */
namespace MT4ExpertAdvisor.Code.Model
{
    public enum OrderAction
    {
        Buy,
        Sell
    }
}
