using NorreTo.Collections;
using MatchSolitaire.Model;
using NorreTo.Game;
using MatchSolitaire.View;
using MatchSolitaire.Localization;

namespace MatchSolitaire.ViewModel
{
    public sealed class TutorialSeries
    {
        public static readonly TutorialSeries Instance = new TutorialSeries();

        public int ActiveLevel;
        public int ActiveStep;

        private TutorialSeries()
        {

        }

    }
}
