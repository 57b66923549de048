/*
 * States an in-app purchase attempt can report, with InProgress as the default.
 */
namespace MatchSolitaire.Store
{
    public enum InAppPurchaseResult
    {
        InProgress,
        Canceled,
        Failed,
        AlreadyOwned
    }
}
