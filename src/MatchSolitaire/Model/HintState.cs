/*
 * Single shared instance holding two public hint counters that callers change directly.
 */
namespace MatchSolitaire.Model
{
	public sealed class HintState
	{
		public static readonly HintState Instance = new HintState();

		private HintState()
        {

		}

		public int ObjectiveHintCount;
		public int MatchesRemainingHintCount;
	}
}
