/*
 * Error is pinned to -1, so WrongKey is 0 and NoAccountAccess is 4.
 */
namespace MT4ExpertAdvisor.Code.Model
{
    public enum MetatraderAccessStatus
    {
        Error = -1,
        WrongKey,
        NoAccess,
        NoServerAccess,
        Success,
        NoAccountAccess
    }
}
