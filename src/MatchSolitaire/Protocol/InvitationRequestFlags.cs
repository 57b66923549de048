/*
 * Bit flags selecting the invitation operations of one request; None is 0.
 */
using System;

namespace MatchSolitaire.Protocol
{
    [Flags]
    public enum InvitationRequestFlags
    {
        None,

        GetInvitationCode = 1 << 0,

        ClaimInvitationReward = 1 << 1,
    }
}
