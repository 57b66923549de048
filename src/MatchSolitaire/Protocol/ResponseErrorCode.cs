/*
 * Response-level status: None is 0, and UpdateRequired is 1.
 */
namespace MatchSolitaire.Protocol
{
    public enum ResponseErrorCode
    {
        None = 0,

        UpdateRequired = 1,
    }
}
