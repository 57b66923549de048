/*
 * Holds the ordered cards of one board stack, with index 0 as the bottom card and the last entry
 * as the top. Its type and index are fixed at construction and give it the short Id used in move
 * text. DealCardCount turns the number of cards into the number of deals left.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchSolitaire.Model
{
	public sealed class CardStack
	{
		private List<Card> _stack;
		public readonly CardStackType StackType;
		public readonly Int32 Index;
		public readonly String Id;
		public Int32 DealCardCount;

		/// <summary>
		/// Ids: completed "c", stock "s", free cells lettered from 'a' (index 1 gives "b"), playing
		/// stacks numbered from 1 (index 0 gives "1"), and any other type "?" followed by the
		/// index.
		/// </summary>
		public CardStack(CardStackType stackType, Int32 index)
		{
			_stack = new List<Card>();
			this.StackType = stackType;
			this.Index = index;
			if (stackType == CardStackType.Completed)
			{
				Id = "c";
			}
			else if (stackType == CardStackType.Freecell)
			{
				Id = FormattableString.Invariant($"{(Char)('a' + index)}");
			}
			else if (stackType == CardStackType.Playing)
			{
				Id = FormattableString.Invariant($"{index + 1}");
			}
			else if (stackType == CardStackType.Stock)
			{
				Id = "s";
			}
			else
			{
				Id = FormattableString.Invariant($"?{index}");
			}
		}

		/// <summary>
		/// Rounds up, so 10 cards dealt 4 at a time leave 3 deals; a deal count of zero means no
		/// deals remain.
		/// </summary>
		public Int32 GetDealsRemaining()
		{
			if (DealCardCount == 0)
			{
				return 0;
			}
			return (Int32)Math.Ceiling((Double)_stack.Count / (Double)DealCardCount);
		}

		public Int32 Count { get { return _stack.Count; } }

		public Card TopCard
		{
			get
			{
				if (_stack.Count == 0)
				{
					return null;
				}
				return _stack[_stack.Count - 1];
			}
		}

		public Card BottomCard
		{
			get
			{
				if (_stack.Count == 0)
				{
					return null;
				}
				return _stack[0];
			}
		}

		public IEnumerable<Card> Cards { get { return _stack; } }

		public IEnumerable<Card> EnumerateCardsTopDown()
		{
			if (_stack.Count == 0)
			{
				yield break;
			}
			for (Int32 i = _stack.Count - 1; i >= 0; --i)
			{
				yield return _stack[i];
			}
		}

		public void Add(Card card)
		{
			if (card == null)
			{
				throw new ArgumentNullException("card");
			}
			_stack.Add(card);
		}

		public Card Remove()
		{
			if (_stack.Count == 0)
			{
				throw new InvalidOperationException("Stack empty.");
			}
			Card card = _stack[_stack.Count - 1];
			_stack.RemoveAt(_stack.Count - 1);
			return card;
		}

		public Card GetAt(Int32 index)
		{
			if (index >= _stack.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			return _stack[index];
		}

		public void SetAt(Int32 index, Card card)
		{
			if (index >= _stack.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			_stack[index] = card;
		}

		public Card RemoveAt(Int32 index)
		{
			if (index >= _stack.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			Card card = _stack[index];
			_stack.RemoveAt(index);
			return card;
		}

		public void InsertAt(Int32 index, Card card)
		{
			if (index > _stack.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			_stack.Insert(index, card);
		}

		/// <summary>
		/// Yields the top card first and goes down count cards.
		/// </summary>
		public IEnumerable<Card> GetTopCards(Int32 count)
		{
			if (count > _stack.Count)
			{
				throw new ArgumentOutOfRangeException("count");
			}
			if (_stack.Count == 0)
				yield break;

			Int32 index = _stack.Count;
			for (Int32 i = 0; i < count; ++i)
			{
				--index;
				yield return _stack[index];
			}
		}

		/// <summary>
		/// Counts from the top: 0 is the top card, 1 is the card below it.
		/// </summary>
		public Card GetTopCard(Int32 index)
		{
			if (index > _stack.Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			return _stack[_stack.Count - 1 - index];
		}

		public Card[] ToArray()
		{
			return _stack.ToArray();
		}

		/// <summary>
		/// The clone gets its own list but holds the same Card objects, so changing a card's flags
		/// shows in both stacks.
		/// </summary>
		public CardStack Clone()
		{
			var clone = new CardStack(StackType, Index);
			clone._stack = new List<Card>(_stack);
			clone.DealCardCount = DealCardCount;
			return clone;
		}

		public override string ToString()
		{
			return FormattableString.Invariant($"{StackType}[{Index}] Count: {Count} TopCard: {(_stack.Count == 0 ? "(Empty)" : TopCard.ToString())}");
		}
	}
}
