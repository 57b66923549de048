/*
 * Source of a reward; Unspecified, at 0, is the default.
 */
using MatchSolitaire.Protocol;

namespace MatchSolitaire.ViewModel
{
    public enum RewardSource
    {
        Unspecified,

        Journey,

        Levels,

        Offerwall,

        TeamEvent,

        Invitation,

        Referral,

        Gift,
    }
}
