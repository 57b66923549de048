/*
 * Combinable bit flags for what an event request asks for, and the phases an event goes through,
 * with Inactive as the default.
 */
using System;

namespace MatchSolitaire.Protocol
{
    [Flags]
    public enum EventRequestFlags
    {
        None,

        EnterEvent = (1 << 0),

        ClaimReward = (1 << 1),

        JoinTeam = (1 << 2),
    }

    public enum EventStatus
    {
        Inactive,

        ActiveOpen,

        ActiveClosed,

        Complete
    }
}
