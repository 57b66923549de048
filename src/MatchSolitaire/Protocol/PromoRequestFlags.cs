/*
 * Combinable promo request flags with values 1, 2, 4 and 8; for example, 9 asks for a code and the
 * history.
 */
using System;

namespace MatchSolitaire.Protocol
{
    [Flags]
    public enum PromoRequestFlags
    {
        None,

        GetPromoCode = 1 << 0,

        ActivatePromoCode = 1 << 1,

        ClaimPromoReward = 1 << 2,

        GetPromoHistory = 1 << 3,
    }
}
