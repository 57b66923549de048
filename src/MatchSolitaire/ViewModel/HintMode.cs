/*
 * Hint modes: Play is 0 and Rewind is 1.
 */
namespace MatchSolitaire.ViewModel
{
    public enum HintMode
    {
        Play = 0,

        Rewind = 1
    }
}
