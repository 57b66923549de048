/*
 * Deck size choices, counting up from 0, and suit counts, whose SuitType values equal the number
 * of suits, 1 to 4.
 */
namespace MatchSolitaire.Model
{
    public enum DeckType
    {
        MicroDeck,
        MiniDeck,
        HalfDeck,
        FullDeck,
        DoubleDeck
    }

    public enum SuitType
    {
        OneSuit = 1,
        TwoSuits = 2,
        ThreeSuits = 3,
        FourSuits = 4
    }
}
