/*
 * Match sizes whose values equal the digit in their names, 2 to 4.
 */
namespace MatchSolitaire.Model
{
    public enum MatchType
    {
        Match2 = 2,
        Match3 = 3,
        Match4 = 4
    }
}
