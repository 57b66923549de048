/*
 * Result structs returned by client API calls. Each pairs an outcome, either a Success flag or a
 * view model ErrorCode, with that call's payload: a coin reward, a link or promo code, promo
 * history, or rank and level statistics. In a default instance Success is false, numbers are zero
 * and arrays are null.
 */
using NorreTo.Serialization.PortableBinary;
using Microsoft.Xna.Framework;
using System.Net.Http;
using System.Security.Cryptography;

namespace MatchSolitaire.Client
{
    public struct EventRewardResult
    {
        public bool Success;

        public int CoinReward;
    }

    public struct GetStatsResult
    {
        public bool Success;

        public int Rank;

        public int NextLevelId;

        public int PreviousLevelId;

        public int TopPercent;

        public byte[] HistogramData;
    }

    public struct CreateLinkCodeResult
    {
        public MatchSolitaire.ViewModel.ErrorCode ErrorCode;

        public ulong LinkCode;
    }

    public struct CreatePromoCodeResult
    {
        public MatchSolitaire.ViewModel.ErrorCode ErrorCode;

        public ulong PromoCode;
    }

    public struct PromoRewardResult
    {
        public MatchSolitaire.ViewModel.ErrorCode ErrorCode;

        public int CoinReward;
    }

    public struct PromoHistoryResult
    {
        public MatchSolitaire.ViewModel.ErrorCode ErrorCode;

        public MatchSolitaire.Protocol.PromoInfo[] PromoInfos;
    }

    public struct InvitationRewardResult
    {
        public MatchSolitaire.ViewModel.ErrorCode ErrorCode;

        public int CoinReward;
    }
}
