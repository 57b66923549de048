/*
 * Pairs a Reward with a title and detail text, all fixed at construction.
 */
namespace MatchSolitaire.ViewModel
{
    public sealed class RewardInfo
    {
        public readonly string Title;
        public readonly string Detail;
        public readonly Reward Reward;

        public RewardInfo(string title, string detail, Reward reward)
        {
            Title = title;
            Detail = detail;
            Reward = reward;
        }
    }
}
