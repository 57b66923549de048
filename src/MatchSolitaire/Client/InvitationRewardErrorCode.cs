namespace Match.Client
{
    /// <summary>
    /// Error codes of an invitation reward claim; compared with <see cref="MatchSolitaire.ViewModel.ErrorCode"/>.
    /// </summary>
    public static class InvitationRewardErrorCode
    {
        public const int None = 0;
    }
}
