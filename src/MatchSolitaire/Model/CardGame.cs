/*
 * Holds one match-solitaire game: its board, its counters and its undo/redo history. Create builds
 * empty stacks, and Generate must follow to build, shuffle, decorate and deal the cards. Restore
 * instead takes saved stacks and recomputes the counters from them, and RestoreMove and
 * RestoreRedoCount then refill the history. Move validates and applies each move type, records it
 * in _moves and keeps the match counters and the completion flag in step; Undo and Redo reverse
 * and replay those steps. EnumerateUniqueMoves and GetMatchCombinations list the candidate moves
 * using buffers that belong to the instance.
 */
using NorreTo.Diagnostics;
using NorreTo.PlatformServices;
using System;
using System.Collections.Generic;



namespace MatchSolitaire.Model
{
	public sealed class CardGame
	{
		/// <summary>
		/// Kept as given, so ToString can print it together with the seed.
		/// </summary>
		public readonly CardGameParameters Parameters;

		private MoveRule _moveRule;
		private MatchRule _matchRule;
		private CardMoveStack _moves;

		/// <summary>
		/// Kept in step by Deal, Move, UnvalidatedMove, Undo and UpdateInternalState. In
		/// ItemCollect games these count collectible cards rather than groups of MatchSize cards.
		/// </summary>
		private int _matchesCompleteCount;
		private int _matchesRemainingCount;
		private int _cardCount;
		private bool _isComplete;

		// Re-usable structures to avoid frequent heap allocations when possible
		private List<CardStack> _tempMatchStacks = new List<CardStack>(32);
		/// <summary>
		/// Backing field for HintLevel. It is set only through the setter, so a positive level
		/// always clears IsPerfect.
		/// </summary>
		private int _hintLevel;
		/// <summary>
		/// Result buffer for GetMatchCombinations. It holds exactly MatchSize slots and is rebuilt
		/// only when MatchSize no longer matches its length.
		/// </summary>
		private List<CardStack> _matchCombinations;
		/// <summary>
		/// Index stack used by GetMatchCombinations. Since one instance is shared, two combination
		/// enumerations that run interleaved would corrupt each other.
		/// </summary>
		private readonly Stack<int> _CombinationsStack = new Stack<int>(64);

		private CardGame(CardGameParameters parameters)
		{
			// Only sets fields and counters; no stacks or cards exist until Create or Restore
			// supplies a Board.
			if (parameters == null)
			{
				throw new ArgumentNullException("parameters");
			}

			Parameters = parameters;

			MatchSize = parameters.MatchSize;
			SuitCount = parameters.SuitCount;
			ColumnCount = parameters.ColumnCount;
			DeckCount = parameters.DeckCount;
			GameType = parameters.GameType;

			_moveRule = new MoveRule();
			_matchRule = new MatchRule(parameters.MatchSize);
			_moves = new CardMoveStack();

			_matchesCompleteCount = 0;
			_matchesRemainingCount = 0;
			_cardCount = 0;

			// Game isn't complete until all suits are complete
			_isComplete = false;

			// Game is perfect until the memento is used or hints or power-ups are used
			IsPerfect = true;
		}

		public static CardGame Create(CardGameParameters parameters)
		{
			// The board only has empty stacks after this; Generate, or Deal with a prepared deck,
			// has to run before play.
			CardGame game = new CardGame(parameters);
			game.CreateBoard();
			return game;
		}

		public static CardGame Restore(
			CardGameParameters parameters,
			int seed,
			List<CardStack> stacks,
			List<CollectibleId> collectibleIds,
			bool isPerfect,
			int hintLevel)
		{
			// The initializer assigns in order, so HintLevel is set after IsPerfect; a positive
			// saved hint level therefore clears IsPerfect even when isPerfect is true.
			CardGame game = new CardGame(parameters)
			{
				Seed = seed,
				Board = new CardBoard(stacks),
				CollectibleIds = collectibleIds,
				IsPerfect = isPerfect,
				HintLevel = hintLevel
			};

			// This runs before any RestoreMove, so the HasMadeMoves it computes from an empty
			// _moves is false until the restored moves are pushed.
			game.UpdateInternalState();
			return game;
		}

		/// <summary>
		/// Pushes a saved move without applying it to the board, because the restored stacks
		/// already reflect it.
		/// </summary>
		public void RestoreMove(CardMove move)
		{
			_moves.Push(move);
			if (!HasMadeMoves)
			{
				HasMadeMoves = true;
			}
		}

		public void RestoreRedoCount(int count)
		{
			// A positive redo count alone also marks the game as played, even if no undo entries
			// are restored.
			_moves.RedoCount = count;
			if (count > 0 && !HasMadeMoves)
			{
				HasMadeMoves = true;
			}
		}

		private void UpdateInternalState()
		{
			CardGame game = this;
			// A player deal moves at most one card onto each playing stack, so the deal size
			// equals the column count.
			game.Board.StockStack.DealCardCount = game.Board.PlayingStacks.Length;

			int halfDealCount = 0;
			// Must give the same result as the matching block in CreateBoard, since both set
			// StartingStockCount. For example, 26 decks of 4 over 10 columns is 104 cards, which
			// gives 6 rows and leaves 44 in stock, or 54 when closed.
			if (GameType.HasFlag(GameType.HalfDeal))
			{
				int totalCards = DeckCount * MatchSize;
				int rows = GetHalfDealCount(totalCards, ColumnCount);
				if (IsClosed)
				{
					// Start a closed game at a half deal and all stacks can immediately be unclosed
					--rows;
				}
				halfDealCount = totalCards - rows * ColumnCount;
			}

			StartingStockCount = halfDealCount;

			if (GameType.HasFlag(GameType.ItemCollect))
			{
				// Example: 5 collectible ids with 3 cards still carrying one gives remaining 3 and
				// complete 2.
				int collectedCount = game.CollectibleIds?.Count ?? 0;
				int itemCount = 0;
				int cardCount = 0;
				foreach (Card card in Board.AllCards)
				{
					if (card.CollectibleId != CollectibleId.None)
					{
						++itemCount;
					}
					++cardCount;
				}

				// While these values are inverted in the UI they work for compatibility of MatchesCompleteCount and can work for equality checks
				game._matchesRemainingCount = itemCount;
				game._matchesCompleteCount = collectedCount - itemCount;
				game._cardCount = cardCount;
				game._isComplete = itemCount <= 0;
			}
			else
			{
				// DeckCount counts groups of MatchSize cards. So 12 completed cards with MatchSize
				// 4 gives 3 complete and DeckCount minus 3 remaining.
				game._matchesCompleteCount = game.Board.CompletedStack.Count / game.MatchSize;
				game._matchesRemainingCount = game.DeckCount - game._matchesCompleteCount;
				game._cardCount = game.DeckCount * game.MatchSize;
				game._isComplete = game.Board.CompletedStack.Count == game._cardCount;
			}
			game.HasMadeMoves = _moves.Count != 0;
			// Must match the suit Generate chose, which is derived from the seed in the same way.
			if (game.SuitCount <= 1) game.SingleSuit = (CardSuit)GetSingleCardSuit();
		}

		private int GetSingleCardSuit()
		{
			// Keeps the low two bits of the seed, giving 0 to 3 even for a negative seed; seed 6
			// gives 2.
			return (Seed & 3);
		}

		public int Seed { get; private set; }
		public List<CollectibleId> CollectibleIds { get; private set; }
		public CardBoard Board { get; private set; }
		public int MatchSize { get; private set; }
		public int SuitCount { get; private set; }
		public CardSuit SingleSuit { get; set; }
		public int DeckCount { get; private set; }
		/// <summary>
		/// Undo and redo depth come straight from the move stack, so restored moves count as well.
		/// </summary>
		public int MoveCount => _moves.UndoCount;
		/// <summary>
		/// Counts only Move calls that passed validation in this instance; it is not saved or
		/// restored here.
		/// </summary>
		public int SessionMoveCount { get; private set; }
		public int RedoCount => _moves.RedoCount;
		public bool HasMadeMoves { get; private set; }
		public bool IsPerfect { get; private set; }
		public int ColumnCount { get; private set; }
		public GameType GameType { get; private set; }
		public int StartingStockCount { get; private set; }
		public bool HasStock => GameType.HasFlag(GameType.HalfDeal);
		public bool HasBlockers => GameType.HasFlag(GameType.Blockers);
		public bool HasPlanters => GameType.HasFlag(GameType.Planters);
		public bool IsClosed => GameType.HasFlag(GameType.Closed);

		public bool IsComplete
		{
			get { return _isComplete; }
		}

		public int MatchesCompleteCount
		{
			get
			{
				return _matchesCompleteCount;
			}
		}

		public int MatchesRemainingCount
		{
			get
			{
				return _matchesRemainingCount;
			}
		}

		public int HintLevel
		{
			get
			{
				return _hintLevel;
			}
			set
			{
				// Lowering the level back to zero later does not restore IsPerfect.
				_hintLevel = value;
				if (value > 0)
				{
					IsPerfect = false;
				}
			}
		}

		public bool Matches(Card card1, Card card2)
		{
			return _matchRule.Matches(card1, card2);
		}

		public bool CanMove(CardStack from, CardStack to)
		{
			return _moveRule.IsMoveValid(from, to);
		}

		/// <summary>
		/// Has no side effects. It must agree with the validation half of Move, which repeats these
		/// checks, so any rule change belongs in both.
		/// </summary>
		public bool CanMove(CardMove move)
		{
			bool success = false;

			if (move.MoveType == CardMoveType.Deal)
			{
				// Deal moves don't stack up
				if (Board.StockStack.Count >= move.CardCount)
				{
					success = true;
				}
			}
			else if (move.MoveType == CardMoveType.Move)
			{
				// A plain move can move on any stack
				// Move rules apply when the stack is selected
				if (_moveRule.IsMoveValid(move.Sources[0], move.Destination))
				{
					success = true;
				}
			}
			else if (move.MoveType == CardMoveType.Match)
			{
				if (_matchRule.IsMoveValid(move.Sources, move.Destination))
				{
					success = true;
				}
			}
			else if (move.MoveType == CardMoveType.CollectCards)
			{
				// Skip validation
				success = true;
			}
			else if (move.MoveType == CardMoveType.MakeWild)
			{
				// Skip validation
				success = true;
			}
			else if (move.MoveType == CardMoveType.ReorderStack)
			{
				// Skip validation
				success = true;
			}

			return success;
		}

		/// <summary>
		/// Runs in two phases: validation, which for Match and CollectCards also updates the
		/// counters, then the board changes. Unknown move types pass neither check and return
		/// false. The isRedo flag only suppresses recording, so Redo can replay an entry already
		/// held by _moves.
		/// </summary>
		public bool Move(CardMove move, bool isRedo = false)
		{
			bool success = false;

			if (move.MoveType == CardMoveType.Deal)
			{
				// Deal moves don't stack up
				if (Board.StockStack.Count >= move.CardCount)
				{
					success = true;
				}
			}
			else if (move.MoveType == CardMoveType.Move)
			{
				// A plain move can move on any stack
				// Move rules apply when the stack is selected
				if (_moveRule.IsMoveValid(move.Sources[0], move.Destination))
				{
					success = true;
				}
			}
			else if (move.MoveType == CardMoveType.Match)
			{
				if (_matchRule.IsMoveValid(move.Sources, move.Destination))
				{
					// Counted before any card moves, because in ItemCollect games CountMatches
					// reads the sources' top cards, which the loop below removes.
					int matchCount = CountMatches(move);
					_matchesCompleteCount += matchCount;
					_matchesRemainingCount -= matchCount;
					success = true;
				}
			}
			else if (move.MoveType == CardMoveType.CollectCards)
			{
				// Power-up moves (collect, wild, reorder) permanently clear IsPerfect, even if
				// applying them fails further down.
				IsPerfect = false;

				int matchCount = CountMatches(move);
				_matchesCompleteCount += matchCount;
				_matchesRemainingCount -= matchCount;
				// Skip validation
				success = true;
			}
			else if (move.MoveType == CardMoveType.MakeWild)
			{
				IsPerfect = false;

				// Skip validation
				success = true;
			}
			else if (move.MoveType == CardMoveType.ReorderStack)
			{
				IsPerfect = false;

				// Skip validation
				success = true;
			}

			if (success)
			{
				if (move.MoveType == CardMoveType.Deal)
				{
					// The incoming move object is not recorded. DealNextRow records its own Deal
					// move with the number of cards really dealt.
					DealNextRow(false, isRedo);
				}
				else if (move.MoveType == CardMoveType.Move || move.MoveType == CardMoveType.Match)
				{
					bool hasFaceDown = false;
					// One flag slot per source. It is attached to the move only if some source had
					// a hidden card revealed, so Undo has to allow SourceOptions to be null.
					var sourceOptions = new CardMove.UndoOptions[move.Sources.Count];

					// Move from all sources (for match moves)
					for (int i = 0; i < move.Sources.Count; ++i)
					{
						var sourceStack = move.Sources[i];
						// Cards move one per source, each source's top card in list order; Undo
						// walks the same list backwards to put them back.
						Card card = sourceStack.Remove();
						move.Destination.Add(card);

						if (move.Destination.StackType == CardStackType.Completed)
						{
							if (card.CollectibleId != CollectibleId.None)
							{
								if (!GameType.HasFlag(GameType.ItemCollect))
								{
									// Remove reference to collectible if it's moving to a finished stack and item collecting isn't enabled
									card.CollectibleId = CollectibleId.None;
								}
							}
						}

						// Removing a playing stack's top card may expose a face-down card. That
						// card is turned up here and the fact is recorded, so Undo can hide it
						// again.
						if (sourceStack.StackType == CardStackType.Playing)
						{
							Card sourceTopCard = sourceStack.TopCard;
							if (sourceTopCard != null)
							{
								if (sourceTopCard.IsFaceDown)
								{
									hasFaceDown = true;
									sourceOptions[i] |= CardMove.UndoOptions.FaceDown;

									sourceTopCard.IsFaceDown = false;
								}
							}
						}
					}

					if (hasFaceDown)
					{
						move.SourceOptions = sourceOptions;
					}

					PushMoveOntoStack(move, isRedo);
					// Completion is rechecked after every move or match. A plain move leaves the
					// counter unchanged, so it only confirms the current state.
					_isComplete = _matchesRemainingCount <= 0;
				}
				else if (move.MoveType == CardMoveType.CollectCards)
				{
					bool hasFaceDown = false;
					var sourceOptions = new CardMove.UndoOptions[move.Sources.Count];

					for (int i = 0; i < move.Sources.Count; ++i)
					{
						var sourceStack = move.Sources[i];
						// SourceIndexes[i] picks the card inside Sources[i]; every collected card
						// goes to the completed stack in list order.
						Card collectedCard = sourceStack.RemoveAt(move.SourceIndexes[i]);
						Board.CompletedStack.Add(collectedCard);

						if (collectedCard.CollectibleId != CollectibleId.None)
						{
							if (!GameType.HasFlag(GameType.ItemCollect))
							{
								// Remove reference to collectible if it's moving to a finished stack and item collecting isn't enabled
								collectedCard.CollectibleId = CollectibleId.None;
							}
						}

						if (sourceStack.StackType == CardStackType.Playing)
						{
							Card sourceTopCard = sourceStack.TopCard;
							if (sourceTopCard != null)
							{
								if (sourceTopCard.IsFaceDown)
								{
									hasFaceDown = true;
									sourceOptions[i] |= CardMove.UndoOptions.FaceDown;

									sourceTopCard.IsFaceDown = false;
								}
							}
						}
					}

					if (hasFaceDown)
					{
						move.SourceOptions = sourceOptions;
					}

					PushMoveOntoStack(move, isRedo);
					_isComplete = _matchesRemainingCount <= 0;
				}
				else if (move.MoveType == CardMoveType.MakeWild)
				{
					// Only the top card of the first source is affected. A card that is already
					// wild makes the move fail and leaves nothing recorded.
					Card card = move.Sources?[0]?.TopCard;
					if (card != null && !card.IsWild)
					{
						card.IsWild = true;
						PushMoveOntoStack(move, isRedo);
					}
					else
					{
						// This failure comes after IsPerfect was cleared, and SessionMoveCount
						// below still increases, because the counter sits inside the outer success
						// block.
						success = false;

					}
				}
				else if (move.MoveType == CardMoveType.ReorderStack)
				{
					bool hasFaceDown = false;
					var sourceOptions = new CardMove.UndoOptions[move.Sources.Count];

					var stack = move.Sources[0];
					// Copy the current order first, since SetAt overwrites positions the loop
					// still reads. New position x gets the card that was at SourceIndexes[x], so
					// indexes [2,0,1] turn A,B,C into C,A,B.
					List<Card> cards = new List<Card>(stack.Cards);
					for (int x = 0; x < move.SourceIndexes.Count; ++x)
					{
						stack.SetAt(x, cards[move.SourceIndexes[x]]);
					}

					if (stack.StackType == CardStackType.Playing)
					{
						Card sourceTopCard = stack.TopCard;
						if (sourceTopCard != null)
						{
							if (sourceTopCard.IsFaceDown)
							{
								hasFaceDown = true;
								sourceOptions[0] |= CardMove.UndoOptions.FaceDown;

								sourceTopCard.IsFaceDown = false;
							}
						}
					}

					if (hasFaceDown)
					{
						move.SourceOptions = sourceOptions;
					}

					PushMoveOntoStack(move, isRedo);
				}
				else
				{
					throw new NotSupportedException("Unsupported move type.");
				}

				if (success && !HasMadeMoves)
				{
					HasMadeMoves = true;
				}

				// Counts every attempt that passed validation, including a MakeWild that was
				// rejected above.
				SessionMoveCount++;
			}

			return success;
		}

		private void PushMoveOntoStack(CardMove move, bool isRedo)
		{
			// Redo passes true so that a move replayed from the history is not pushed again as a
			// new entry, which would clear or duplicate it.
			if (isRedo)
			{
				return;
			}
			_moves.Push(move);
		}

		/// <summary>
		/// Applies a move with no rule checks. Revealed cards are turned up without setting
		/// SourceOptions, so a later Undo leaves them face up. Deal goes through DealNextRow, which
		/// records a fresh Deal move of its own.
		/// </summary>
		internal void UnvalidatedMove(CardMove move)
		{
			if (move.MoveType == CardMoveType.Deal)
			{
				DealNextRow();
				return;
			}

			if (move.MoveType == CardMoveType.Match)
			{
				// Counted before the loop moves the cards, for the same top-card reason as in
				// Move.
				int matchCount = CountMatches(move);
				_matchesCompleteCount += matchCount;
				_matchesRemainingCount -= matchCount;
			}

			foreach (CardStack source in move.Sources)
			{
				Card card = source.Remove();
				move.Destination.Add(card);

				if (source.StackType == CardStackType.Playing)
				{
					Card sourceTopCard = source.TopCard;
					if (sourceTopCard != null && sourceTopCard.IsFaceDown)
					{
						sourceTopCard.IsFaceDown = false;
					}
				}
			}

			_moves.Push(move);
			_isComplete = _matchesRemainingCount <= 0;
		}


		public bool CanUndo => _moves.CanUndo;

		/// <summary>
		/// Reverses the latest recorded move step by step in the opposite order to Move. Any undo
		/// attempt clears IsPerfect, even when there is nothing to undo.
		/// </summary>
		public CardMove Undo()
		{
			CardMove move = null;
			if (_moves.CanUndo)
			{
				move = _moves.Undo();
				if (move.MoveType == CardMoveType.Deal)
				{
					// Undo the deal move by pulling cards back into the stock
					for (int i = move.CardCount - 1; i >= 0; --i)
					{
						Card card = Board.PlayingStacks[i].Remove();
						card.IsFaceDown = true;
						Board.StockStack.Add(card);
					}
				}
				else if (move.MoveType == CardMoveType.Move || move.MoveType == CardMoveType.Match)
				{
					for (int i = move.Sources.Count - 1; i >= 0; --i)
					{
						var sourceStack = move.Sources[i];
						// The revealed card is hidden again before the moved card comes back on
						// top of it. Doing this afterwards would turn the returned card face down
						// instead.
						if (move.SourceOptions != null && move.SourceOptions[i].HasFlag(CardMove.UndoOptions.FaceDown))
						{
							sourceStack.TopCard.IsFaceDown = true;
						}

						Card card = move.Destination.Remove();
						sourceStack.Add(card);
						if (sourceStack.StackType == CardStackType.Stock)
						{
							card.IsFaceDown = true;
						}
					}

					if (move.MoveType == CardMoveType.Match)
					{
						// Counted after the cards are back on their sources, so in ItemCollect
						// games the top cards read by CountMatches are the matched ones again.
						int matchCount = CountMatches(move);
						_matchesCompleteCount -= matchCount;
						_matchesRemainingCount += matchCount;
					}
				}
				else if (move.MoveType == CardMoveType.CollectCards)
				{
					for (int i = move.Sources.Count - 1; i >= 0; --i)
					{
						var sourceStack = move.Sources[i];
						if (move.SourceOptions != null && move.SourceOptions[i].HasFlag(CardMove.UndoOptions.FaceDown))
						{
							sourceStack.TopCard.IsFaceDown = true;
						}
						// The completed stack gives cards back last first, which pairs each one
						// with Sources[i] when walked backwards, and InsertAt returns it to its
						// old index.
						Card card = Board.CompletedStack.Remove();
						sourceStack.InsertAt(move.SourceIndexes[i], card);
						if (sourceStack.StackType == CardStackType.Stock)
						{
							card.IsFaceDown = true;
						}
					}

					int collectCount = CountMatches(move);
					_matchesCompleteCount -= collectCount;
					_matchesRemainingCount += collectCount;
				}
				else if (move.MoveType == CardMoveType.MakeWild)
				{
					move.Sources[0].TopCard.IsWild = false;
				}
				else if (move.MoveType == CardMoveType.ReorderStack)
				{
					var stack = move.Sources[0];
					List<Card> cards = new List<Card>(stack.Cards);

					// The top card is hidden again while the order still matches the forward
					// reorder, because that is the card the reorder revealed.
					if (move.SourceOptions != null && move.SourceOptions[0].HasFlag(CardMove.UndoOptions.FaceDown))
					{
						move.Sources[0].TopCard.IsFaceDown = true;
					}

					for (int i = 0; i < move.SourceIndexes.Count; ++i)
					{
						// Inverts the forward mapping: the card now at position i returns to
						// SourceIndexes[i]. With indexes [2,0,1], C,A,B becomes A,B,C again.
						stack.SetAt(move.SourceIndexes[i], cards[i]);
					}
				}
				else
				{
					throw new NotSupportedException("Unsupported move type");
				}

				// Any undone move can reopen the game, so the flag is cleared without recounting.
				_isComplete = false;
			}

			if (IsPerfect)
			{
				IsPerfect = false;
			}

			return move;
		}

		public bool CanRedo => _moves.CanRedo;

		public CardMove PeekRedo()
		{
			CardMove move = null;
			if (_moves.CanRedo)
			{
				move = _moves.PeekRedo();
			}
			return move;
		}

		public CardMove Redo()
		{
			CardMove move = null;
			if (_moves.CanRedo)
			{
				move = _moves.Redo();

				// The result of Move is ignored here; the move was taken from the redo side either
				// way.
				this.Move(move, isRedo: true);
			}
			return move;
		}

		/// <summary>
		/// Stacks are listed in a fixed order: completed, ColumnCount playing stacks, ColumnCount
		/// free cells, then stock. The CardBoard built from this list receives them in that order.
		/// </summary>
		private void CreateBoard()
		{
			int stackCount = ColumnCount;
			CardStack[] playingStacks = new CardStack[stackCount];
			for (int s = 0; s < playingStacks.Length; s++)
			{
				playingStacks[s] = new CardStack(CardStackType.Playing, s);
			}

			CardStack[] fcStacks = new CardStack[stackCount];
			for (int s = 0; s < fcStacks.Length; s++)
			{
				fcStacks[s] = new CardStack(CardStackType.Freecell, s);
			}

			CardStack finishedStack = new CardStack(CardStackType.Completed, 0);
			CardStack stockStack = new CardStack(CardStackType.Stock, 0);

			List<CardStack> allStacks = new List<CardStack>();
			allStacks.Add(finishedStack);
			allStacks.AddRange(playingStacks);
			allStacks.AddRange(fcStacks);
			allStacks.Add(stockStack);

			CardBoard board = new CardBoard(allStacks);

			Seed = 0;
			_matchesCompleteCount = 0;
			_matchesRemainingCount = 0;
			_cardCount = 0;
			Board = board;
			_moves.Clear();
			_isComplete = false;

			int halfDealCount = 0;
			if (GameType.HasFlag(GameType.HalfDeal))
			{
				int totalCards = DeckCount * MatchSize;
				int rows = GetHalfDealCount(totalCards, stackCount);
				if (IsClosed)
				{
					// Start a closed game at a half deal and all stacks can immediately be opened
					--rows;
				}
				// Stock left after the opening rows, for example 104 cards over 10 columns: 6
				// rows, so 104 - 60 = 44. This must match the count Deal actually leaves.
				halfDealCount = totalCards - rows * stackCount;
			}

			StartingStockCount = halfDealCount;
		}

		/// <summary>
		/// The same seed and parameters always produce the same deck, blockers, planters and
		/// collectible placement, because every random choice comes from one sequence seeded here
		/// and drawn in a fixed order.
		/// </summary>
		public void Generate(int seed, CollectibleId[] collectibleIds)
		{
			Trace.Write(TraceLevel.Trace, FormattableString.Invariant($"Generate: Seed: {seed}"));

			Seed = seed;
			RandomSequenceGenerator rsg = new RandomSequenceGenerator(seed, false);
			int firstSuit = 0;
			if (SuitCount <= 1) firstSuit = GetSingleCardSuit();
			SingleSuit = (CardSuit)firstSuit;
			int currentSuit;
			List<Card> deck = new List<Card>();
			CardValue currentValue = CardValue.Ace;

			// Each pass adds one group of MatchSize cards with the same value, with suits cycling
			// through SuitCount starting at firstSuit. SuitCount 2 and MatchSize 4 give suits
			// 0,1,0,1, and a single suit repeats firstSuit.
			for (int dn = 1; dn <= DeckCount; ++dn)
			{
				currentSuit = 0;
				for (int m = 0; m < MatchSize; ++m)
				{
					deck.Add(new Card((CardSuit)((currentSuit + firstSuit) & 3), currentValue, CollectibleId.None));
					if (SuitCount > 1)
					{
						++currentSuit;
						if (currentSuit >= SuitCount)
						{
							currentSuit = 0;
						}
					}
				}
				++currentValue;
				if (currentValue > CardValue.King)
				{
					currentValue = CardValue.Ace;
					if (DeckCount >= 26)
					{
						// Occasionally we'll skip a couple of suit values, but not so many it would mess
						// things up for multi-suit modes
						if(SuitCount > MatchSize)
						{
							// After each run of values up to King, large games move the starting
							// suit along by SuitCount minus MatchSize, modulo 4; for example, 4
							// suits with matches of 2 move it by 2.
							firstSuit = (firstSuit + (SuitCount - MatchSize)) & 3;
						}
					}
				}
			}

			rsg.Shuffle(deck);

			if (HasBlockers)
			{
				// Blockers may only go on cards dealt at the start. With a half deal the last
				// eligible deck index is rows times columns minus one, because deck index i lands
				// in column i modulo the column count.
				int blockerCount = rsg.Next(0, ((DeckCount > 13) ? 3 : 2) + 1);
				int columnCount = Board.PlayingStacks.Length;
				int maxBlockerCardIndex;
				if (GameType.HasFlag(GameType.HalfDeal))
				{
					maxBlockerCardIndex = GetHalfDealCount(deck.Count, columnCount) * columnCount - 1;
				}
				else
				{
					maxBlockerCardIndex = deck.Count - 1;
				}

				// Build a random column sequence for blocker evaluation
				List<int> columns = new List<int>();
				for (int c = 0; c < columnCount; c++)
				{
					columns.Add(c);
				}
				rsg.Shuffle(columns);

				List<CardValue> blockerMatches = new List<CardValue>();
				List<Card> allAvailableTopArrangements = new List<Card>();
				HashSet<CardValue> visitedCards = new HashSet<CardValue>();

				foreach (int column in columns)
				{
					allAvailableTopArrangements.Clear();
					visitedCards.Clear();

					// Walks one column's cards from the first dealt upward. It keeps the first
					// card of each value and stops at a card whose value is already a blocker, so
					// later blockers sit at or below that card.
					for (int i = column; i <= maxBlockerCardIndex; i += columnCount)
					{
						Card card = deck[i];
						if (!visitedCards.Contains(card.Value))
						{
							visitedCards.Add(card.Value);

							if (card.CollectibleId == CollectibleId.None)
							{
								allAvailableTopArrangements.Add(card);
							}
						}

						if (blockerMatches.Contains(card.Value))
						{
							break;
						}
					}

					if (allAvailableTopArrangements.Count > 0)
					{
						Card blockerCard = allAvailableTopArrangements[rsg.Next(0, allAvailableTopArrangements.Count)];
						if (blockerCard.CollectibleId == CollectibleId.None)
						{
							blockerMatches.Add(blockerCard.Value);
							blockerCard.IsBlocker = true;
						}

						// The count is checked only after a blocker is marked, so a drawn
						// blockerCount of zero still gives one blocker whenever some column has a
						// candidate.
						if (blockerMatches.Count >= blockerCount)
						{
							break;
						}
					}
				}
			}

			if (HasPlanters)
			{
				int planterCount = rsg.Next(1, ((DeckCount > 13) ? 3 : 2) + 1);
				List<Card> allAvailableCards = new List<Card>();
				foreach (Card card in deck)
				{
					if (!card.IsBlocker)
					{
						allAvailableCards.Add(card);
					}
				}
				rsg.Shuffle(allAvailableCards);

				// Planters are the first planterCount cards of the shuffled non-blocker list.
				for (int i = 0; i < planterCount; i++)
				{
					allAvailableCards[i].IsPlanter = true;
				}
			}

			if (collectibleIds != null)
			{
				int collectiblePositionMax;
				if (GameType.HasFlag(GameType.Closed) || GameType.HasFlag(GameType.ItemCollect))
				{
					// In closed mode we have less control over the matches, so place all collectibles within the stock
					collectiblePositionMax = deck.Count;
				}
				else
				{
					collectiblePositionMax = deck.Count / 2;
				}

				List<Card> avaialbleCollectibles = new List<Card>();
				List<Card> secondaryAvailableCollectibles = new List<Card>();
				int i = 0;
				foreach (Card card in deck)
				{
					if (!card.IsBlocker && !card.IsPlanter)
					{
						// The bound is inclusive: with a 52-card deck and no closed or
						// item-collect flag, positions 0 to 26 are primary and the rest secondary.
						if (i <= collectiblePositionMax)
						{
							avaialbleCollectibles.Add(card);
						}
						else
						{
							secondaryAvailableCollectibles.Add(card);
						}
					}
					++i;
				}
				rsg.Shuffle(avaialbleCollectibles);

				// When there are at least as many ids as the primary bound, the shuffled secondary
				// cards are appended after the primary ones, so primary cards are still used
				// first.
				if (collectibleIds.Length >= collectiblePositionMax && secondaryAvailableCollectibles.Count > 0)
				{
					rsg.Shuffle(secondaryAvailableCollectibles);

					// Bypass the collectiblePositionMax, by preferring to add some secondary ones if it will definitely allow for the collectibles to be allocated
					foreach (Card card in secondaryAvailableCollectibles)
					{
						avaialbleCollectibles.Add(card);
					}
				}

				// Ids beyond the number of available cards are left without a card, but they are
				// still stored in CollectibleIds by Deal.
				for (int collectibleNumber = 0; collectibleNumber < collectibleIds.Length && collectibleNumber < avaialbleCollectibles.Count; collectibleNumber++)
				{
					avaialbleCollectibles[collectibleNumber].CollectibleId = collectibleIds[collectibleNumber];
				}
			}

			Deal(deck, collectibleIds);
		}

		/// <summary>
		/// Adds cards to the stacks already on the Board, then sets the counters for a fresh game.
		/// Without a stock, deck[i] goes to column i modulo the column count; with one, every card
		/// goes to the stock first.
		/// </summary>
		public void Deal(List<Card> deck, CollectibleId[] collectibleIds)
		{
			if(collectibleIds == null)
			{
				CollectibleIds = null;
			}
			else
			{
				CollectibleIds = new List<CollectibleId>(collectibleIds);
			}

			CardStack[] playingStacks = Board.PlayingStacks;
			List<Card> stockCards = new List<Card>();
			int totalCount = 0;
			int sIndex = 0;
			foreach (Card card in deck)
			{
				// A null entry still advances the column index, so it leaves a gap in the rotation
				// rather than shifting later cards.
				if(card != null)
				{
					if (!HasStock)
					{
						playingStacks[sIndex].Add(card);
						if (GameType.HasFlag(GameType.Closed))
						{
							card.IsFaceDown = true;
						}
					}
					else
					{
						stockCards.Add(card);
					}
					++totalCount;
					// DeckIndex starts at 1 and skips null entries.
					card.DeckIndex = totalCount;
				}

				++sIndex;
				if (sIndex >= playingStacks.Length)
				{
					sIndex = 0;
				}
			}

			// Insert cards into the stock in reverse order. We always deal cards from the top of the stock stack.
			stockCards.Reverse();
			foreach (Card card in stockCards)
			{
				card.IsFaceDown = true;
				Board.StockStack.Add(card);
			}

			_matchesCompleteCount = 0;
			if (GameType.HasFlag(GameType.ItemCollect))
			{
				_matchesRemainingCount = collectibleIds?.Length ?? 0;
			}
			else
			{
				// Example: 104 cards with MatchSize 4 leave 26 matches remaining.
				_matchesRemainingCount = (MatchSize == 0) ? 0 : totalCount / MatchSize;
			}
			_cardCount = totalCount;
			Board.StockStack.DealCardCount = playingStacks.Length;

			// This only finds cards when there is no stock, since half-deal cards reach the
			// columns only afterwards, where DealNextRow places them face down in closed games.
			if (GameType.HasFlag(GameType.Closed))
			{
				// In closed mode the top cards of the play stacks get uncovered from the stock so that the entire board is accessible.
				foreach (CardStack playingStack in playingStacks)
				{
					Card topCard = playingStack.TopCard;
					if (topCard != null)
					{
						topCard.IsFaceDown = false;
					}
				}
			}

			if (GameType.HasFlag(GameType.HalfDeal))
			{
				// Start with half the cards dealt
				int rows = GetHalfDealCount(Board.StockStack.Count, Board.PlayingStacks.Length);
				if (IsClosed)
				{
					// Start a closed game at a half deal and all stacks can immediately be opened
					--rows;
				}

				for (int r = 0; r < rows; ++r)
				{
					DealNextRow(startingDeal: true);
				}
			}

			Trace.Write(TraceLevel.Trace, FormattableString.Invariant($"Deal: MatchSize: {MatchSize} Cards: {_cardCount} PlayStacks: {Board.PlayingStacks.Length} Stock: {Board.StockStack.Count}"));
		}

		/// <summary>
		/// Puts at most one stock card on each playing stack from the left, stopping early when the
		/// stock runs out. Only deals made during play are recorded, with the real count, and these
		/// always place cards face up.
		/// </summary>
		public void DealNextRow(bool startingDeal = false, bool isRedo = false)
		{
			CardStack[] playingStack = Board.PlayingStacks;
			CardStack stockStack = Board.StockStack;

			int movedCards = 0;
			for (int i = 0; i < playingStack.Length; ++i)
			{
				if (stockStack.Count == 0)
				{
					break;
				}

				Card card = stockStack.Remove();

				if (startingDeal)
				{
					if (IsClosed)
					{
						card.IsFaceDown = true;
					}
					else
					{
						card.IsFaceDown = false;
					}
				}
				else
				{
					card.IsFaceDown = false;
				}

				playingStack[i].Add(card);
				movedCards++;
			}

			if (!startingDeal && movedCards > 0)
			{
				CardMove move = CardMove.Deal(movedCards);
				PushMoveOntoStack(move, isRedo);
				// A deal brings new cards into play, so the game cannot stay complete.
				_isComplete = false;
			}
		}

		private static int GetHalfDealCount(int cardCount, int columns)
		{
			// Half the number of full rows, rounded up: 104 cards over 10 columns gives ceil(10.4
			// / 2) = 6.
			return (int)Math.Ceiling(((double)cardCount) / ((double)columns) / 2.0);
		}

		private int CountMatches(CardMove move)
		{
			// In ItemCollect games the count is the number of moved cards that carry a
			// collectible. The cards are read in place, so callers must run this while those cards
			// are still at the sources.
			if (GameType.HasFlag(GameType.ItemCollect))
			{
				// Matches are counted based on collectible cards
				if (move.MoveType == CardMoveType.CollectCards)
				{
					int count = 0;
					for (int i = 0; i < move.SourceIndexes.Count; i++)
					{
						var card = move.Sources[i].GetAt(move.SourceIndexes[i]);
						if (card != null && card.CollectibleId != CollectibleId.None)
						{
							count++;
						}
					}
					return count;
				}
				else
				{
					int count = 0;
					foreach (var sourceStack in move.Sources)
					{
						var card = sourceStack.TopCard;
						if (card != null && card.CollectibleId != CollectibleId.None)
						{
							count++;
						}
					}
					return count;
				}
			}

			if (move.MoveType == CardMoveType.CollectCards)
			{
				var cardsMoving = move.SourceIndexes.Count;
				if (cardsMoving == MatchSize)
				{
					return 1;
				}
				else
				{
					return cardsMoving / MatchSize;
				}
			}
			else
			{
				// A match of exactly MatchSize cards is one match; otherwise integer division
				// applies, so 8 cards with size 4 count as 2.
				if (move.CardCount == MatchSize)
				{
					return 1;
				}
				else
				{
					return move.CardCount / MatchSize;
				}
			}
		}

		private int CountMatches(List<Card> cards)
		{
			if (GameType.HasFlag(GameType.ItemCollect))
			{
				// Matches are counted based on collectible cards
				int count = 0;
				foreach (var card in cards)
				{
					if (card.CollectibleId != CollectibleId.None)
					{
						count++;
					}
				}
				return count;
			}
			else
			{
				// Same rule as for moves: 8 cards with MatchSize 4 give 2, and 3 cards give 0.
				if (cards.Count == MatchSize)
				{
					return 1;
				}
				else
				{
					return cards.Count / MatchSize;
				}
			}
		}

		/// <summary>
		/// Lazily yields plain moves, match moves and finally one deal. The match list and
		/// combination buffers belong to the instance and are reused across calls, so only one
		/// enumeration should run at a time.
		/// </summary>
		public IEnumerable<CardMove> EnumerateUniqueMoves()
		{
			CardStack[] items = Board.ActiveStacks;

			List<CardStack> matchStacks = _tempMatchStacks;

			if (_matchCombinations == null || _matchCombinations.Count != MatchSize)
			{
				_matchCombinations = new List<CardStack>(new CardStack[MatchSize]);
			}
			List<CardStack> matchCombinations = _matchCombinations;

			int fromIndex = 0;
			foreach (CardStack fromStack in items)
			{
				++fromIndex;
				if (fromStack.Count > 0)
				{
					Card fromCard = fromStack.TopCard;
					// Face-down cards are never moved or matched from.
					if (!fromCard.IsFaceDown)
					{
						// Move the stack to other empty stack
						matchStacks.Clear();

						bool hasMovedToEmptyPlayStack = false;
						bool hasMovedToEmptyFreecell = false;

						int toIndex = 0;
						foreach (CardStack toStack in items)
						{
							++toIndex;
							if (toStack.Count == 0)
							{
								// Among empty destinations, only the first empty playing stack and
								// the first empty free cell are tried. A single card is never
								// offered to an empty stack of its own type.
								if (fromStack.Count == 1 && fromStack.StackType == toStack.StackType)
								{
									// It doesn't make sense to move single cards to an empty stack of the same type
									continue;
								}

								if (toStack.StackType == CardStackType.Playing)
								{
									if (hasMovedToEmptyPlayStack)
									{
										// We've already tried moving to an empty play stack
										continue;
									}
									hasMovedToEmptyPlayStack = true;
								}
								else if (toStack.StackType == CardStackType.Freecell)
								{
									if (hasMovedToEmptyFreecell)
									{
										// We've already tried moving to an empty freecell
										continue;
									}
									hasMovedToEmptyFreecell = true;
								}
							}

							if (toStack != fromStack)
							{
								// Must not be the same stack
								if (toStack.Count > 0 && toIndex > fromIndex) // don't check previous stacks since those moves would have already been checked
								{
									// Find potential match stacks
									Card toCard = toStack.TopCard;
									if (_matchRule.Matches(toCard, fromCard) && !toCard.IsFaceDown)
									{
										matchStacks.Add(toStack);
									}
								}
								if (_moveRule.IsMoveValid(fromStack, toStack))
								{
									yield return CardMove.Move(fromStack, toStack);
								}
							}
						}

						// The from stack goes last into the group. With MatchSize 3 and three
						// later matches, the four stacks give the combinations ABC, ABD, ACD and
						// BCD.
						if (matchStacks.Count + 1 >= MatchSize)
						{
							matchStacks.Add(fromStack);

							if (matchStacks.Count == MatchSize)
							{
								yield return CardMove.Move(matchStacks, Board.CompletedStack);
							}
							else
							{
								foreach (var matchCombination in GetMatchCombinations(matchStacks, matchCombinations))
								{
									yield return CardMove.Move(matchCombination, Board.CompletedStack);
								}
							}
						}
					}
				}
			}

			if (Board.StockStack.Count > 0)
			{
				// Mirrors DealNextRow: as many cards as there are columns, or fewer if the stock
				// is nearly empty.
				int cardCount = Math.Min(Board.PlayingStacks.Length, Board.StockStack.Count);
				yield return CardMove.Deal(cardCount);
			}
		}

		public CardMove[] GetMoves()
		{
			// The array length comes from _moves.Count and is then filled in the order in which
			// _moves enumerates.
			CardMove[] moves = new CardMove[_moves.Count];
			int i = 0;
			foreach(CardMove move in _moves)
			{
				moves[i] = move;
				++i;
			}
			return moves;
		}

		/// <summary>
		/// Creates an enumerable that can enumerate moves.
		/// </summary>
		internal IEnumerable<CardMove> GetMovesEnumerator() => _moves;

		/// <summary>
		/// Enumerates combinations of the given stacks, filling the result buffer with each combination.
		/// </summary>
		/// <param name="stacks"></param>
		/// <param name="resultBuffer"></param>
		/// <returns></returns>
		public IEnumerable<List<CardStack>> GetMatchCombinations(List<CardStack> stacks, List<CardStack> resultBuffer)
		{
			// Uses a stack of next indexes instead of recursion. Each yield returns the same
			// resultBuffer, in index order: from A, B, C with a buffer of two it yields AB, then
			// AC, then BC. Each combination must be used before the next step.
			var stack = _CombinationsStack;
			stack.Clear();
			stack.Push(0);

			while (stack.Count > 0)
			{
				// The depth of the stack is the next buffer slot to fill, and the popped value is
				// the first candidate index for that slot.
				int buffer = stack.Count - 1;
				int i = stack.Pop();

				while (i < stacks.Count)
				{
					resultBuffer[buffer++] = stacks[i++];
					// Pushing i records where this slot resumes, so after a yield the slot is
					// retried with the next stack.
					stack.Push(i);

					if (buffer == resultBuffer.Count)
					{
						yield return resultBuffer;
						break;
					}
				}
			}
		}

		public override string ToString()
		{
			return ToString(CardGameParametersFormat.Identifier);
		}

		public string ToString(CardGameParametersFormat format)
		{
			string result;

			// For seed 42 the three formats end in "#42", " #42" and "42" after the parameter
			// text.
			if (format == CardGameParametersFormat.Link)
			{
				result = FormattableString.Invariant($"{Parameters.ToString(format)}#{Seed}");
			}
			else if (format == CardGameParametersFormat.Display)
			{
				result = FormattableString.Invariant($"{Parameters.ToString(format)} #{Seed}");
			}
			else
			{
				result = FormattableString.Invariant($"{Parameters.ToString(format)}{Seed}");
			}

			return result;
		}
	}
}
