/*
 * Two build choices with explicit values 1 and 2, so no member is zero.
 */
namespace MT4ExpertAdvisor.Code.Model
{
    public enum BuildParam
    {
        ResearchTerminal = 1,
        Full = 2
    }
}
