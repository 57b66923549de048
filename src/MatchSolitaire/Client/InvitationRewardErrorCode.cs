namespace Match.Client
{
    /// <summary>
    /// Error codes of an invitation reward claim; compared with <see cref="MatchSolitaire.ViewModel.ErrorCode"/>.
    /// </summary>
    public static class InvitationRewardErrorCode
    {
        public const int None = 0;

        /// <summary>No player has this invitation code.</summary>
        public const int InvalidCode = 1;

        /// <summary>The player has already claimed an invitation reward.</summary>
        public const int AlreadyClaimed = 2;

        /// <summary>The invitation code is the claimer's own.</summary>
        public const int OwnCode = 3;
    }
}
