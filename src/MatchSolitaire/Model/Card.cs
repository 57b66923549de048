using System;
using MatchSolitaire.View;

namespace MatchSolitaire.Model
{
	/// <summary>
	/// Represents a card in the deck (excluding jokers).
	/// </summary>
	public sealed class Card
	{
		/// <summary>
		/// Gets the card's suit.
		/// </summary>
		public readonly CardSuit Suit;

		/// <summary>
		/// Gets the card's value/rank.
		/// </summary>
		public readonly CardValue Value;

		/// <summary>
		/// Gets the zero-based index of the card's deck,
		/// when using multiple decks.
		/// </summary>
		public int DeckIndex;

		/// <summary>
		/// Gets the card's identifier for a collectible
		/// that is attached to the card.
		/// </summary>
		public CollectibleId CollectibleId;

		/// <summary>
		/// Gets a value indicating whether the card is
		/// face down (covered).
		/// </summary>
		public bool IsFaceDown;

		/// <summary>
		/// Change only through IsBlocker and IsPlanter, which recompute Id.
		/// </summary>
		private bool _isBlocker;

		private bool _isPlanter;

		/// <summary>
		/// Initializes a new instance of the <see cref="Card"/> class.
		/// </summary>
		/// <param name="suit">The card's suit.</param>
		/// <param name="value">The card's value.</param>
		public Card(CardSuit suit, CardValue value, CollectibleId collectibleId = CollectibleId.None)
		{
			this.Suit = suit;
			this.Value = value;
			// Id ignores DeckIndex, CollectibleId, IsFaceDown and IsWild, so matching cards from
			// different decks share an Id. Both flags start false here.
			this.Id = GetCardId(suit, value, false, false);
			this.CollectibleId = collectibleId;
		}

		private static byte GetCardId(CardSuit suit, CardValue value, bool isBlocker, bool isPlanter)
		{
			// Id = (value - 1) + 13 * suit + 13 * S * band, where S is the number of CardSuit
			// values. Band is 2 for a planter, else 1 for a blocker, else 0, so planter wins when
			// both are set. With S = 4, a blocker Ace of suit value 0 gives 0 + 0 + 52 = 52. If
			// suits run 0 to S - 1, the largest Id is 39 * S - 1, so S must stay at most 6 to fit
			// a byte.
			return (byte)(((int)value - 1 + 13 * (int)suit) + 13 * Enum.GetValues(typeof(CardSuit)).Length * (isPlanter
				? 2 : (isBlocker ? 1 : 0)));
		}

		/// <summary>
		/// Gets the card's unique identifier.
		/// </summary>
		public byte Id { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether the
		/// card is a blocker card.
		/// </summary>
		public bool IsBlocker
		{
			get
			{
				return _isBlocker;
			}
			set
			{
				_isBlocker = value;
				// Reads the current IsPlanter so setting one flag keeps the other's effect on Id.
				Id = GetCardId(Suit, Value, value, IsPlanter);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the
		/// card contains a plant.
		/// </summary>
		public bool IsPlanter
		{
			get
			{
				return _isPlanter;
			}
			set
			{
				_isPlanter = value;
				Id = GetCardId(Suit, Value, IsBlocker, value);
			}
		}

		/// <summary>
		/// Gets or sets the card's view.
		/// </summary>
		public CardView View { get; set; }

		/// <summary>
		/// Gets a value indicating whether the card is a wild cards.
		/// </summary>
		public bool IsWild { get; internal set; }


		/// <summary>
		/// Gets a value indicating whether the card (or its contents) is locked in place on the table.
		/// </summary>
		public bool IsLockedInPlace
		{
			// Blockers count as locked even when face up.
			get { return IsFaceDown || IsBlocker; }
		}

		/// <summary>
		/// Determines whether this card is equal to the
		/// specified card value.
		/// </summary>
		/// <remarks>
		/// Use this method to determine whether the card
		/// can be matched (added to the foundations or
		/// be matched on a playing stack).
		/// </remarks>
		/// <param name="card">The other card to match against.</param>
		/// <returns>
		/// Returns <c>true</c> if the cards have the same
		/// suit and value. Returns <c>false</c> if not or
		/// if the card does not exist.
		/// </returns>
		public bool Matches(Card other)
		{
			if (other == null)
			{
				return false;
			}
			// Compares suit and value only. Deck index, flags and collectible are ignored.
			return Suit == other.Suit && Value == other.Value;
		}

		/// <summary>
		/// Determines whether the specified card
		/// precedes this card in a playing stack.
		/// </summary>
		/// <param name="other">The other card.</param>
		/// <returns>
		/// Returns <c>true</c> if the card precedes the
		/// other card (Ace of Spades precedes Two of Spades).
		/// Returns <c>false</c> if not or if the card does not exist.
		/// </returns>
		public bool Precedes(Card other)
		{
			if (other == null)
			{
				return false;
			}
			// Sequences wrap, so King precedes Ace.
			return (Value + 1 == other.Value)
				|| (Value == CardValue.King && other.Value == CardValue.Ace);
		}

		/// <summary>
		/// Determines whether the specified card
		/// follows this card in a playing stack.
		/// </summary>
		/// <param name="other">The other card.</param>
		/// <returns>
		/// Returns <c>true</c> if the card follows the
		/// other card (Two of Spades follows Ace of Spades).
		/// Returns <c>false</c> if not or if the card does not exist.
		/// </returns>
		public bool Follows(Card other)
		{
			if (other == null)
			{
				return false;
			}
			return (Value == other.Value + 1)
				|| (Value == CardValue.Ace && other.Value == CardValue.King);
		}

		/// <summary>
		/// Gets the card value following this card in a playing stack.
		/// </summary>
		/// <returns>The value which follows this card's value.</returns>
		public CardValue GetFollowingValue()
		{
			// King wraps to Ace; Value + 1 would leave the named values.
			if (Value == CardValue.King)
			{
				return CardValue.Ace;
			}
			return Value + 1;
		}

		/// <summary>
		/// Gets the card value preceding this card in a playing stack.
		/// </summary>
		/// <returns>The value which precedes this card's value.</returns>
		public CardValue GetPrecedingValue()
		{
			// Ace wraps to King.
			if (Value == CardValue.Ace)
			{
				return CardValue.King;
			}
			return Value - 1;
		}

		/// <summary>
		/// Gets the name of the card value.
		/// </summary>
		/// <returns>The name of the card value.</returns>
		public static string GetValueName(CardValue value)
		{
			// Indexes by the enum's integer value, so only 0 to 13 are in range, and 0 maps to the
			// placeholder.
			return ValueNames[(int)value];
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the card.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents the current <see cref="Card"/>.
		/// </returns>
		public override string ToString()
		{
			// Uses the enum member names, not ValueNames, under the invariant culture.
			return FormattableString.Invariant($"{Value}Of{Suit}");
		}

		/// <summary>
		/// Entry i names the CardValue whose integer is i; the first entry only pads index 0.
		/// </summary>
		private static readonly string[] ValueNames = {
			".", // Force the names to 1-based indexing
			"A", // Ace
			"2", // Two
			"3", // Three
			"4", // Four
			"5", // Five
			"6", // Six, 
			"7", // Seven
			"8", // Eight
			"9", // Nine
			"10", // Ten
			"J", // Jack
			"Q", // Queen
			"K", // King
		};
	}
}
