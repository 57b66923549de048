namespace Match.Client
{
    /// <summary>
    /// Error codes of a promo (gift) code claim; compared with <see cref="MatchSolitaire.ViewModel.ErrorCode"/>.
    /// </summary>
    public static class PromoRewardErrorCode
    {
        public const int None = 0;

        /// <summary>No active gift has this code.</summary>
        public const int InvalidCode = 1;

        /// <summary>The gift was already claimed.</summary>
        public const int AlreadyClaimed = 2;

        /// <summary>The gift was sent by the claimer.</summary>
        public const int OwnCode = 3;
    }
}
