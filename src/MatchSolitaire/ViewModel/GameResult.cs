namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// What a journey level has already been credited with.
    /// </summary>
    public sealed class GameResult
    {
        public bool IsPerfect { get; set; }

        public bool IsWorldRecord { get; set; }
    }
}
