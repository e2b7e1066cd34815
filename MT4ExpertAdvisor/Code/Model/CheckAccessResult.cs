/*
 * Three outcomes of an access check, numbered 0 to 2 by declaration order.
 */
namespace MT4ExpertAdvisor.Code.Model
{
    public enum CheckAccessResult
    {
        Success,
        ShowLogin,
        Failure
    }
}
