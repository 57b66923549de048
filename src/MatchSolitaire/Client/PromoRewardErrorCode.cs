namespace Match.Client
{
    /// <summary>
    /// Error codes of a promo (gift) code claim; compared with <see cref="MatchSolitaire.ViewModel.ErrorCode"/>.
    /// </summary>
    public static class PromoRewardErrorCode
    {
        public const int None = 0;
    }
}
