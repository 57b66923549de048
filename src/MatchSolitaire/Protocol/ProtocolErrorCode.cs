/*
 * Generic protocol result: 0 for success, -1 for failure.
 */
namespace MatchSolitaire.Protocol
{
    public enum ProtocolErrorCode
    {
        Fail = -1,

        Success = 0,
    }
}
