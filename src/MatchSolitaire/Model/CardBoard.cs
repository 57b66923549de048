using System;
using System.Collections.Generic;

namespace MatchSolitaire.Model
{
	/// <summary>
	/// Contains the layout, position and state for all card stacks.
	/// </summary>
	public sealed class CardBoard
	{
		/// <summary>
		/// Gets all card stacks in the board.
		/// </summary>
		public readonly CardStack[] AllStacks;

		/// <summary>
		/// Gets all active (non-foundation) card stacks in the board.
		/// </summary>
		public readonly CardStack[] ActiveStacks;

		/// <summary>
		/// Gets the completed card stack in the board.
		/// </summary>
		public readonly CardStack CompletedStack;

		/// <summary>
		/// Gets the playing stacks in the board.
		/// </summary>
		public readonly CardStack[] PlayingStacks;

		/// <summary>
		/// Gets the free cell stacks in the board.
		/// </summary>
		public readonly CardStack[] FreeCells;

		/// <summary>
		/// Gets the stock stack in the board.
		/// </summary>
		public readonly CardStack StockStack;
		
		

		/// <summary>
		/// Initializes a new instance of the <see cref="CardBoard"/> class.
		/// </summary>
		/// <param name="cardStacks">The list of card stacks for the <see cref="CardBoard"/>.</param>
		public CardBoard(List<CardStack> cardStacks)
		{
			if (cardStacks == null)
				throw new ArgumentNullException("cardStacks");

			// Categories fill in input order. ActiveStacks interleaves playing stacks and free
			// cells as they appear.
			List<CardStack> activeStacks = new List<CardStack>();
			List<CardStack> playingStacks = new List<CardStack>();
			List<CardStack> freeCells = new List<CardStack>();
			CardStack completedStack = null;
			CardStack stockStack = null;

			// analyzes the layout
			foreach (CardStack cardStack in cardStacks)
			{
				// Stacks of any other type are kept only in AllStacks.
				if (cardStack.StackType == CardStackType.Completed)
				{
					if (completedStack == null)
					{
						completedStack = cardStack;
					}
					else
					{
						// can't have a game with more than one foundation, at least not by default
						throw new ArgumentException("Only one completed stack is supported in a layout.");
					}
				}
				else if (cardStack.StackType == CardStackType.Stock)
				{
					if (stockStack == null)
					{
						stockStack = cardStack;
					}
					else
					{
						// can't have a game with more than one stock, at least not by default
						throw new ArgumentException("Only one stock stack is supported in a layout.");
					}
				}
				else if (cardStack.StackType == CardStackType.Playing)
				{
					playingStacks.Add(cardStack);
					activeStacks.Add(cardStack);
				}
				else if (cardStack.StackType == CardStackType.Freecell)
				{
					freeCells.Add(cardStack);
					activeStacks.Add(cardStack);
				}
			}

			if (completedStack == null)
			{
				throw new ArgumentException("At least one completed stack must be specified.");
			}
			if (stockStack == null)
			{
				throw new ArgumentException("At least one stock stack must be specified.");
			}
			// Playing stacks and free cells count together toward the minimum of three.
			if (playingStacks.Count + freeCells.Count < 3)
			{
				throw new ArgumentException("A minimum of 3 playable stacks is required.");
			}

			// The arrays are copies, so later edits to the input list don't change the board. The
			// stacks themselves are shared.
			this.AllStacks = cardStacks.ToArray();
			this.ActiveStacks = activeStacks.ToArray();
			this.PlayingStacks = playingStacks.ToArray();
			this.FreeCells = freeCells.ToArray();
			this.CompletedStack = completedStack;
			this.StockStack = stockStack;
		}

		/// <summary>
		/// Iterates all cards in the board.
		/// </summary>
		/// <returns>Yields all cards in the board.</returns>
		public IEnumerable<Card> AllCards
		{
			get
			{
				// Lazy: reads stack contents at iteration time, in AllStacks order.
				foreach (CardStack cardStack in AllStacks)
					foreach (Card card in cardStack.Cards)
						yield return card;
			}
		}

		/// <summary>
		/// Creates a deep copy of the card board.
		/// </summary>
		/// <returns>The new card board.</returns>
		public CardBoard Clone()
		{
			List<CardStack> clonedCardStacks = new List<CardStack>();
			foreach (CardStack cardStack in this.AllStacks)
			{
				// Going through the constructor makes the category arrays point at the clones, not
				// the originals, and repeats the layout checks.
				clonedCardStacks.Add(cardStack.Clone());
			}
			return new CardBoard(clonedCardStacks);
		}
	}
}
