/*
 * Describes one player action: its type, the stacks it takes cards from, the stack it puts them on
 * and how many cards it involves. Factory methods check the shape of each kind of move. Extra data
 * for reorders, collections and undo flags is kept in a nested object that is created only when a
 * move needs it. ToString gives the short text form of moves, matches and deals.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace MatchSolitaire.Model
{
	public sealed class CardMove
	{
		public readonly CardMoveType MoveType;
		public readonly List<CardStack> Sources;
		public readonly CardStack Destination;
		public readonly int CardCount;
		private CardMoveExtendedParameters ExtendedParameters;

		/// <summary>
		/// Bit flags stored per source in SourceOptions; FaceDown is the only flag defined besides
		/// None.
		/// </summary>
		[Flags]
		public enum UndoOptions
		{
			None = 0,
			FaceDown = 1,
		}

		private CardMove(CardMoveType moveType, List<CardStack> sourceStacks, 
			CardStack destination, int cardCount, CardMoveExtendedParameters extendedParameters)
		{
			MoveType = moveType;
			Sources = sourceStacks;
			Destination = destination;
			CardCount = cardCount;
			ExtendedParameters = extendedParameters;
		}

		/// <summary>
		/// Builds a move from saved data without the factory checks. The extended parameters are
		/// created whenever either list is non-null, and their constructor then keeps an empty list
		/// as null.
		/// </summary>
		internal static CardMove FromReader(CardMoveType moveType, List<CardStack> sourceStacks, List<int> 
			sourceIndexes, List<UndoOptions> sourceOptions, CardStack destination, int cardCount)
		{
			CardMoveExtendedParameters ep = null;
			if (sourceIndexes != null || sourceOptions != null)
			{
				ep = new CardMoveExtendedParameters(sourceIndexes, sourceOptions?.ToArray());
			}
			return new CardMove(moveType, sourceStacks, destination, cardCount, ep);
		}

		/// <summary>
		/// A deal needs at least one card and has no source or destination stack.
		/// </summary>
		public static CardMove Deal(int cardCount)
		{
			if (cardCount < 1)
			{
				throw new ArgumentNullException("cardCount");
			}
			return new CardMove(CardMoveType.Deal, null, null, cardCount, null);
		}

		/// <summary>
		/// Moves a single card onto a stack other than the completed stack; moves onto the
		/// completed stack go through the list overload as matches.
		/// </summary>
		public static CardMove Move(CardStack source, CardStack destination)
		{
			if (destination.StackType == CardStackType.Completed)
			{
				throw new InvalidOperationException();
			}
			List<CardStack> sources = new List<CardStack>(1);
			sources.Add(source);
			return new CardMove(CardMoveType.Move, sources, destination, 1, null);
		}

		/// <summary>
		/// Two or more sources onto the completed stack make a Match, and exactly one source onto
		/// any other stack makes a Move; every other combination throws. CardCount equals the
		/// number of sources, so three matched stacks give CardCount 3. The list is copied, so
		/// later changes by the caller do not alter the move.
		/// </summary>
		public static CardMove Move(List<CardStack> sources, CardStack destination)
		{
			if (destination.StackType == CardStackType.Completed && sources.Count <= 1)
			{
				throw new InvalidOperationException();
			}
			if (destination.StackType != CardStackType.Completed && sources.Count != 1)
			{
				throw new InvalidOperationException();
			}
			CardMoveType moveType;
			if (sources.Count == 1)
			{
				moveType = CardMoveType.Move;
			}
			else if (sources.Count > 1)
			{
				moveType = CardMoveType.Match;
			}
			else
			{
				throw new ArgumentException("sources");
			}
			return new CardMove(moveType, new List<CardStack>(sources), destination, sources.Count, null);
		}

		/// <summary>
		/// The index list is copied and its length becomes CardCount.
		/// </summary>
		public static CardMove ReorderStack(CardStack stack, List<int> indexes)
		{
			var ep = new CardMoveExtendedParameters(new List<int>(indexes), null);
			var sources = new List<CardStack>();
			sources.Add(stack);
			return new CardMove(CardMoveType.ReorderStack, sources, null, indexes.Count, ep);
		}

		public static CardMove MakeCardWild(CardStack stack)
		{
			var sources = new List<CardStack>(1);
			sources.Add(stack);
			return new CardMove(CardMoveType.MakeWild, sources, null, 1, null);
		}

		public static CardMove CollectCards(List<CardStack> stacks, List<int> indexes)
		{
			var ep = new CardMoveExtendedParameters(new List<int>(indexes), null);
			return new CardMove(CardMoveType.CollectCards, 
				new List<CardStack>(stacks), null, indexes.Count, ep);
		}

		public List<int> SourceIndexes
		{
			get { return ExtendedParameters?.SourceIndexes; }
		}

		public UndoOptions[] SourceOptions
		{
			get
			{ 
				return ExtendedParameters?.SourceOptions; 
			}
			// With no extended parameters yet, a new object is made, which keeps a null or empty
			// array as null; otherwise the array is stored as given.
			set
			{
				if (ExtendedParameters == null)
				{
					ExtendedParameters = new CardMoveExtendedParameters(null, value);
				}
				else
				{
					ExtendedParameters.SourceOptions = value;
				}
			}
		}

		/// <summary>
		/// A Move gives the source id then the destination id, so playing stack 3 to the first free
		/// cell gives "3a". A Match gives '*' followed by the source ids in sorted order, and a
		/// Deal gives "+". Any other type throws NotSupportedException.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			if (MoveType == CardMoveType.Move)
			{
				sb.Append(Sources[0].Id);
				sb.Append(Destination.Id);
			}
			else if (MoveType == CardMoveType.Match)
			{
				// NOTE: We store card ids alpabetically, since that's how they're compared
				var sortedSources = new List<CardStack>(Sources);
				sortedSources.Sort((a, b) => { return a.Id.CompareTo(b.Id); });

				sb.Append('*');
				foreach (var source in sortedSources)
				{
					sb.Append(source.Id);
				}
			}
			else if (MoveType == CardMoveType.Deal)
			{
				sb.Append("+");
			}
			else
			{
				throw new NotSupportedException();
			}
			return sb.ToString();
		}

		/// <summary>
		/// Holds the optional per-source data; an empty list or array is kept as null, so callers
		/// only have to test for null.
		/// </summary>
		private sealed class CardMoveExtendedParameters
		{
			internal readonly List<int> SourceIndexes;
			internal UndoOptions[] SourceOptions;

			internal CardMoveExtendedParameters(List<int> sourceIndexes,
				UndoOptions[] sourceOptions = null)
			{
				if (sourceIndexes != null && sourceIndexes.Count > 0)
				{
					SourceIndexes = sourceIndexes;
				}
				if (sourceOptions != null && sourceOptions.Length > 0)
				{
					SourceOptions = sourceOptions;
				}
			}
		}
	}
}
