/*
 * Builds three fixed tutorial deals, one per level, each returned as a new CardGame. Every level
 * follows the same steps: list the cards in deal order with null entries mixed in, create
 * parameters and a game from them, fix the game to one suit, then pass the list and a one-entry
 * collectible array to Deal. Nothing here shuffles, so each call hands Deal the same sequence.
 */
using System.Collections.Generic;

namespace MatchSolitaire.Model
{
    public static class TutorialGame
    {
        public static CardGame CreateGameLevel1()
        {
            // Only the level's collectible array names MagicBear; every card in the list is
            // created with CollectibleId.None.
            var collectibles = new CollectibleId[] { CollectibleId.MagicBear };
            // The list reaches Deal in this order, nulls included, so reordering or removing an
            // entry changes what Deal receives. Its 16 entries are 15 cards, three copies each of
            // Ace through Five, plus one null.
            var cardList = new List<Card>();
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Ace, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Ace, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Ace, CollectibleId.None));
            cardList.Add(null);
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Five, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Two, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Two, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Two, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Four, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Four, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Five, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Five, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Three, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Three, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Four, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Hearts, CardValue.Three, CollectibleId.None));

            // The arguments are literal per-level values; level 3 uses the same ones, while level
            // 2 passes 3 where this passes 5.
            var gameParams = CardGameParameters.Create(3, 1, 5, GameType.Open);
            var game = CardGame.Create(gameParams);
            // SingleSuit is set before Deal and matches the suit of every card in this list.
            game.SingleSuit = CardSuit.Hearts;
            game.Deal(cardList, collectibles);
            // The game comes back already dealt, so callers get a ready board without calling Deal
            // themselves.
            return game;
        }

        public static CardGame CreateGameLevel2()
        {
            var collectibles = new CollectibleId[] { CollectibleId.MagicBear };
            // Twelve entries: three nulls and nine Diamonds cards, three each of Ace, Two and
            // Three.
            var cardList = new List<Card>();
            cardList.Add(new Card(CardSuit.Diamonds, CardValue.Three, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Diamonds, CardValue.Two, CollectibleId.None));
            cardList.Add(null);
            cardList.Add(null);
            cardList.Add(new Card(CardSuit.Diamonds, CardValue.Two, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Diamonds, CardValue.Ace, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Diamonds, CardValue.Ace, CollectibleId.None));
            cardList.Add(null);
            cardList.Add(new Card(CardSuit.Diamonds, CardValue.Ace, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Diamonds, CardValue.Three, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Diamonds, CardValue.Two, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Diamonds, CardValue.Three, CollectibleId.None));
            var gameParams = CardGameParameters.Create(3, 1, 3, GameType.Open);
            var game = CardGame.Create(gameParams);
            // As in the other levels, the suit assigned here matches every card in the list.
            game.SingleSuit = CardSuit.Diamonds;
            game.Deal(cardList, collectibles);
            return game;
        }

        public static CardGame CreateGameLevel3()
        {
            var collectibles = new CollectibleId[] { CollectibleId.MagicBear };
            // Sixteen entries with the null first, followed by 15 Spades cards, three each of Ace
            // through Five in a different order from level 1.
            var cardList = new List<Card>();
            cardList.Add(null);
            cardList.Add(new Card(CardSuit.Spades, CardValue.Two, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Ace, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Ace, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Two, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Five, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Ace, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Five, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Three, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Four, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Two, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Five, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Four, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Three, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Four, CollectibleId.None));
            cardList.Add(new Card(CardSuit.Spades, CardValue.Three, CollectibleId.None));

            var gameParams = CardGameParameters.Create(3, 1, 5, GameType.Open);
            // Each call creates and deals its own CardGame through CardGame.Create.
            var game = CardGame.Create(gameParams);
            game.SingleSuit = CardSuit.Spades;
            game.Deal(cardList, collectibles);
            return game;
        }
    }
}
