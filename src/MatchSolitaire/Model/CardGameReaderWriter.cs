/*
 * Saves a CardGame to an ObjectWriter and rebuilds one from an ObjectReader, with a small integer
 * key for each member. WriteTo writes the parameters, the counters and every stack with its cards.
 * It can also write the move history, where each stack is named by its position number. ReadFrom
 * gathers these members, then either restores the board from the saved stacks or generates it
 * again from the seed, and turns each saved move back into a CardMove. When the saved cards have
 * no deck indexes, SetCardDeckIds copies them from a freshly generated game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static System.FormattableString;
using NorreTo.Serialization;

namespace MatchSolitaire.Model
{
	public sealed class CardGameReaderWriter
	{
		public CardGameReaderWriter()
		{
		}

		/// <summary>
		/// Member keys of the top-level game object; the numbers are the stored format, so changing
		/// a value stops streams written with the old value from being read back.
		/// </summary>
		private static class GameMemberKey
		{
			public const int GameParameters = 1;
			public const int GameMoves = 2;
			public const int GameState = 3;
			public const int GameMoveCount = 4;
			public const int IsPerfect = 5;
			public const int RedoCount = 6;
			public const int HintLevel = 7;
		}

		private static class ParametersMemberKey
		{
			public const int MatchSize = 1;
			public const int SuitCount = 2;
			public const int DeckCount = 3;
			public const int ColumnCount = 4;
			public const int GameType = 5;
			public const int Seed = 6;
			public const int CollectibleIds = 8;
		}

		private static class StackMemberKey
		{
			public const int StackType = 1;
			public const int StackIndex = 2;
			public const int Cards = 3;
		}

		private static class CardMemberKey
		{
			public const int CardSuit = 1;
			public const int CardValue = 2;
			public const int CollectibleId = 3;
			public const int IsWild = 4;
			public const int IsFaceDown = 5;
			public const int IsBlocker = 6;
			public const int DeckIndex = 7;
			public const int IsPlanter = 8;
		}

		/// <summary>
		/// Keys of one saved move. DealCount is only recognised by ReadFrom, which stores it in the
		/// same CardCount field as key 6; WriteTo always writes CardCount.
		/// </summary>
		private static class MoveMemberKey
		{
			public const int SourceStackIds = 1;
			public const int DestinationStackId = 2;
			public const int DealCount = 3;
			public const int MoveType = 4;
			public const int SourceStackIndexes = 5;
			public const int CardCount = 6;
			public const int SourceOptions = 7;
		}

		/// <summary>
		/// Writes one game object and flushes the writer. includeMoves adds the move history;
		/// without it only the parameters, counters and board are saved.
		/// </summary>
		public void WriteTo(CardGame game, ObjectWriter writer, bool includeMoves)
		{
			var board = game.Board;
			var gameParameters = game.Parameters;

			// Numbers every stack by position so moves can refer to stacks by an int: completed
			// stack 0, then the playing stacks, then the free cells, then the stock. With 8
			// playing stacks and 4 free cells the stock gets 13. ReadFrom rebuilds the same
			// numbering from the restored board, so both orders must stay identical.
			var stackIndexes = new Dictionary<CardStack, int>();
			var stackIdValue = 0;
			stackIndexes[board.CompletedStack] = stackIdValue++;
			foreach (var card in board.PlayingStacks)
			{
				stackIndexes[card] = stackIdValue++;
			}
			foreach (var card in board.FreeCells)
			{
				stackIndexes[card] = stackIdValue++;
			}
			stackIndexes[board.StockStack] = stackIdValue++;

			// Write the game
			writer.WriteStartObject(); // Game
			{
				// Write the parameters
				writer.WriteStartMember(which: GameMemberKey.GameParameters);
				{
					writer.WriteStartObject(); // Parameters
					{
						writer.WriteMember(which: ParametersMemberKey.MatchSize, value: gameParameters.MatchSize);
						writer.WriteMember(which: ParametersMemberKey.SuitCount, value: gameParameters.SuitCount);
						writer.WriteMember(which: ParametersMemberKey.DeckCount, value: gameParameters.DeckCount);
						writer.WriteMember(which: ParametersMemberKey.ColumnCount, value: gameParameters.ColumnCount);
						writer.WriteMember(which: ParametersMemberKey.GameType, value: (int)gameParameters.GameType);
						writer.WriteMember(which: ParametersMemberKey.Seed, value: game.Seed);
						// The collectible list is written only when it has entries; if it is
						// absent, ReadFrom leaves its list null and passes null on to generation.
						if (game.CollectibleIds != null && game.CollectibleIds.Count > 0)
						{
							writer.WriteStartMember(which: ParametersMemberKey.CollectibleIds); // CollectibleCardCounts
							writer.WriteStartArray();
							foreach (var id in game.CollectibleIds)
							{
								writer.WriteValue((int)id);
							}
							writer.WriteEndArray();
							writer.WriteEndMember();
						}
					}
					writer.WriteEndObject(); // Parameters - gameParameters
				}
				writer.WriteEndMember();

				// NOTE: The game was automatically generated, and we don't care what it
				// was generated as.  The game state will determine where all the cards are.
				writer.WriteMember(which: GameMemberKey.GameMoveCount, value: game.MoveCount);
				writer.WriteMember(which: GameMemberKey.RedoCount, value: game.RedoCount);
				writer.WriteMember(which: GameMemberKey.IsPerfect, value: game.IsPerfect);
				writer.WriteMember(which: GameMemberKey.HintLevel, value: game.HintLevel);

				// Write the stacks
				writer.WriteStartMember(which: GameMemberKey.GameState);
				{
					// The stack array must come after the parameters, seed, collectible ids,
					// IsPerfect and HintLevel, because ReadFrom calls CardGame.Restore as soon as
					// this array ends and uses only the values read up to then.
					writer.WriteStartArray(); // Stacks
					// Each stack carries its type and index, and ReadFrom builds a new CardStack
					// from exactly those two values.
					foreach (var stack in game.Board.AllStacks)
					{
						writer.WriteStartObject(); // Stack
						writer.WriteMember(which: StackMemberKey.StackType, value: (int)stack.StackType);
						writer.WriteMember(which: StackMemberKey.StackIndex, value: stack.Index);
						writer.WriteStartMember(which: StackMemberKey.Cards);
						writer.WriteStartArray(); // Cards
						// Cards are written bottom card first, and ReadFrom adds them back in the
						// same order, so the top card stays on top.
						foreach (var card in stack.Cards)
						{
							writer.WriteStartObject(); // Card
							writer.WriteMember(which: CardMemberKey.CardSuit, value: (int)card.Suit);
							writer.WriteMember(which: CardMemberKey.CardValue, value: (int)card.Value);
							// DeckIndex is always written; ReadFrom takes a zero here to mean the
							// save has no deck indexes.
							writer.WriteMember(which: CardMemberKey.DeckIndex, value: card.DeckIndex);
							// The remaining card members are written only when they differ from
							// the reader's defaults (no collectible, every flag false), which
							// keeps each card small.
							if (card.CollectibleId != CollectibleId.None)
							{
								writer.WriteMember(which: CardMemberKey.CollectibleId, value: (int)card.CollectibleId);
							}
							if (card.IsWild)
							{
								writer.WriteMember(which: CardMemberKey.IsWild, value: true);
							}
							if (card.IsFaceDown)
							{
								writer.WriteMember(which: CardMemberKey.IsFaceDown, value: true);
							}
							if (card.IsBlocker)
							{
								writer.WriteMember(which: CardMemberKey.IsBlocker, value: true);
							}
							if (card.IsPlanter)
							{
								writer.WriteMember(which: CardMemberKey.IsPlanter, value: true);
							}
							writer.WriteEndObject(); // Card
						}
						writer.WriteEndArray(); // Cards
						writer.WriteEndMember();
						writer.WriteEndObject(); // Stack
					}
					writer.WriteEndArray(); // Stacks
				}
				writer.WriteEndMember();

				// Source and destination stacks are looked up in stackIndexes; a stack not on the
				// board makes the dictionary throw KeyNotFoundException.
				if (includeMoves)
				{
					writer.WriteStartMember(which: GameMemberKey.GameMoves);
					writer.WriteStartArray(); // Moves
					// Moves are written in the order the enumerator yields them, and ReadFrom
					// applies them in that same order.
					var moveEnum = game.GetMovesEnumerator();
					foreach (var move in moveEnum)
					{
						writer.WriteStartObject(); // Move
						writer.WriteMember(which: MoveMemberKey.MoveType, value: (int)move.MoveType);

						// Null lists and a null destination are left out entirely; a zero card
						// count is also omitted and reads back as 0.
						if (move.Sources != null)
						{
							writer.WriteStartMember(which: MoveMemberKey.SourceStackIds); // SourceStackIds
							writer.WriteStartArray(); // SourceStackIds
							foreach (var source in move.Sources)
							{
								writer.WriteValue(stackIndexes[source]);
							}
							writer.WriteEndArray(); // SourceStackIds
							writer.WriteEndMember();
						}

						if (move.SourceIndexes != null)
						{
							writer.WriteStartMember(which: MoveMemberKey.SourceStackIndexes); // SourceStackIndexes
							writer.WriteStartArray(); // SourceStackIndexes
							foreach (var source in move.SourceIndexes)
							{
								writer.WriteValue(source);
							}
							writer.WriteEndArray(); // SourceStackIndexes
							writer.WriteEndMember();
						}

						if (move.SourceOptions != null)
						{
							writer.WriteStartMember(which: MoveMemberKey.SourceOptions); // SourceOptions
							writer.WriteStartArray(); // SourceOptions
							foreach (var source in move.SourceOptions)
							{
								writer.WriteValue((int)source);
							}
							writer.WriteEndArray(); // SourceOptions
							writer.WriteEndMember();
						}

						if (move.Destination != null)
						{
							writer.WriteMember(which: MoveMemberKey.DestinationStackId, value: stackIndexes[move.Destination]);
						}
						if (move.CardCount != 0)
						{
							writer.WriteMember(which: MoveMemberKey.CardCount, value: move.CardCount);
						}
						writer.WriteEndObject(); // Move
				}
				writer.WriteEndArray(); // Moves
				writer.WriteEndMember();
				}


			}
			writer.WriteEndObject(); // Game

			writer.Flush();
		}

		/// <summary>
		/// Holds the raw numbers of one saved move until the board exists, since stack ids can only
		/// become CardStack objects after the game is restored or generated.
		/// </summary>
		private sealed class CardMoveParameters
		{
			public CardMoveType MoveType;
			/// <summary>
			/// These lists start empty rather than null, so a move saved without one of them
			/// reaches CardMove.FromReader as an empty list.
			/// </summary>
			public List<int> SourceStackIds = new List<int>(4);
			public readonly List<int> SourceStackIndexes = new List<int>(0);
			public readonly List<CardMove.UndoOptions> SourceOptions = new List<CardMove.UndoOptions>(0);
			/// <summary>
			/// Nullable so that a missing destination stays null instead of turning into stack 0,
			/// the completed stack.
			/// </summary>
			public int? DestinationStackId;
			public int CardCount;
		}

		/// <summary>
		/// Reads one game object and returns the game, or null when the stream does not start with
		/// an object. Members are gathered first; the board is restored inside the loop once the
		/// stack array is read, and the moves are applied only after the whole object has been
		/// consumed.
		/// </summary>
		public CardGame ReadFrom(ObjectReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			CardGame game = null;
			if (reader.ReadStartObject()) // Game
			{
				// These locals keep the values of the members seen so far; any still at their
				// defaults when the stack array or the end of the object is reached are what the
				// game is built with.
				CardGameParameters gameParameters = null;
				int seed = 0;
				List<CollectibleId> collectibleCardCounts = null;
				int redoCount = 0;
				bool isPerfect = false;
				int hintLevel = 0;
				List<CardMoveParameters> moves = null;
				var stackStateValid = false;
				// Starts true and is cleared by the first card read with deck index 0.
				var deckIndicesValid = true;
				while (reader.ReadNextMemberKey())
				{
					if (reader.MemberKey == GameMemberKey.GameParameters)
					{
						if (reader.ReadStartObject()) // Parameters
						{
							var matchSize = 0;
							var suitCount = 0;
							var deckCount = 0;
							var columnCount = 0;
							var gameType = GameType.Open;
							// A parameter missing from the stream stays 0 (or GameType.Open) when
							// it is passed to CardGameParameters.Create.
							while (reader.ReadNextMemberKey())
							{
								if (reader.MemberKey == ParametersMemberKey.MatchSize)
								{
									matchSize = reader.ReadValueAsInt32();
								}
								else if (reader.MemberKey == ParametersMemberKey.SuitCount)
								{
									suitCount = reader.ReadValueAsInt32();
								}
								else if (reader.MemberKey == ParametersMemberKey.DeckCount)
								{
									deckCount = reader.ReadValueAsInt32();
								}
								else if (reader.MemberKey == ParametersMemberKey.ColumnCount)
								{
									columnCount = reader.ReadValueAsInt32();
								}
								else if (reader.MemberKey == ParametersMemberKey.GameType)
								{
									gameType = (GameType)reader.ReadValueAsInt32();
								}
								else if (reader.MemberKey == ParametersMemberKey.Seed)
								{
									seed = reader.ReadValueAsInt32();
								}
								else if (reader.MemberKey == ParametersMemberKey.CollectibleIds)
								{
									if (reader.ReadStartArray()) // CollectibleIds
									{
										collectibleCardCounts = new List<CollectibleId>();
										while (reader.MoveToNextArrayValue())
										{
											var id = (CollectibleId)reader.ReadValueAsInt32();
											collectibleCardCounts.Add(id);
										}
										reader.ReadEndArray(); // CollectibleIds
									}
								}
							}
							reader.ReadEndObject(); // Parameters
							// The parameters are created only once the nested object closes, so
							// its members may appear in any order inside it.
							gameParameters = CardGameParameters.Create(matchSize, suitCount, deckCount, columnCount, gameType);
						}
					}
					else if (reader.MemberKey == GameMemberKey.GameMoveCount)
					{
						var moveCount = reader.ReadValueAsInt32();
					}
					else if (reader.MemberKey == GameMemberKey.RedoCount)
					{
						redoCount = reader.ReadValueAsInt32();
					}
					else if (reader.MemberKey == GameMemberKey.IsPerfect)
					{
						isPerfect = reader.ReadValueAsBoolean();
					}
					else if (reader.MemberKey == GameMemberKey.HintLevel)
					{
						hintLevel = reader.ReadValueAsInt32();
					}
					else if (reader.MemberKey == GameMemberKey.GameMoves)
					{
						// Moves are only collected here; applying them needs the board, which may
						// not exist until later members are read.
						if (reader.ReadStartArray()) // Moves
						{
							moves = new List<CardMoveParameters>();
							while (reader.MoveToNextArrayValue())
							{
								if (reader.ReadStartObject()) // Move
								{
									var mp = new CardMoveParameters();
									while (reader.ReadNextMemberKey())
									{
										if (reader.MemberKey == MoveMemberKey.MoveType)
										{
											mp.MoveType = (CardMoveType)reader.ReadValueAsInt32();
										}
										else if (reader.MemberKey == MoveMemberKey.SourceStackIds)
										{
											if (reader.ReadStartArray()) // SourceStackIds
											{
												while (reader.MoveToNextArrayValue())
												{
													mp.SourceStackIds.Add(reader.ReadValueAsInt32());
												}
												reader.ReadEndArray(); // SourceStackIds
											}
										}
										else if (reader.MemberKey == MoveMemberKey.SourceStackIndexes)
										{
											if (reader.ReadStartArray()) // SourceStackIndexes
											{
												while (reader.MoveToNextArrayValue())
												{
													mp.SourceStackIndexes.Add(reader.ReadValueAsInt32());
												}
												reader.ReadEndArray(); // SourceStackIndexes
											}
										}
										else if (reader.MemberKey == MoveMemberKey.SourceOptions)
										{
											if (reader.ReadStartArray()) // SourceOptions
											{
												while (reader.MoveToNextArrayValue())
												{
													mp.SourceOptions.Add((CardMove.UndoOptions)reader.ReadValueAsInt32());
												}
												reader.ReadEndArray(); // SourceOptions
											}
										}
										else if (reader.MemberKey == MoveMemberKey.DestinationStackId)
										{
											mp.DestinationStackId = reader.ReadValueAsInt32();
										}
										else if (reader.MemberKey == MoveMemberKey.CardCount)
										{
											mp.CardCount = reader.ReadValueAsInt32();
										}
										else if (reader.MemberKey == MoveMemberKey.DealCount)
										{
											// This key shares CardCount with key 6; if a move held
											// both, whichever was read last wins.
											mp.CardCount = reader.ReadValueAsInt32();
										}
									}
									reader.ReadEndObject(); // Move
									moves.Add(mp);
								}
							}
							reader.ReadEndArray(); // Moves
						}
					}
					else if (reader.MemberKey == GameMemberKey.GameState)
					{
						// Restoring the stacks builds the game right away, so this member must
						// follow the parameters, seed, collectible ids, IsPerfect and HintLevel in
						// the stream.
						if (reader.ReadStartArray()) // Stacks
						{
							List<CardStack> stacks = new List<CardStack>();
							while (reader.MoveToNextArrayValue())
							{
								if (reader.ReadStartObject()) // Stack
								{
									// A stack missing its type or index falls back to the
									// completed type and index -1.
									var stackType = CardStackType.Completed;
									var stackIndex = -1;
									var cards = new List<Card>();
									while (reader.ReadNextMemberKey())
									{
										if (reader.MemberKey == StackMemberKey.StackType)
										{
											stackType = (CardStackType)reader.ReadValueAsInt32();
										}
										else if (reader.MemberKey == StackMemberKey.StackIndex)
										{
											stackIndex = reader.ReadValueAsInt32();
										}
										else if (reader.MemberKey == StackMemberKey.Cards)
										{
											if (reader.ReadStartArray()) // Cards
											{
												while (reader.MoveToNextArrayValue())
												{
													if (reader.ReadStartObject()) // Card
													{
														// These defaults match what WriteTo leaves out: no
														// collectible and all flags false.
														var suit = CardSuit.Diamonds;
														var value = (CardValue)0;
														var deckIndex = 0;
														var collectibleId = CollectibleId.None;
														var wild = false;
														var faceDown = false;
														var blocker = false;
														var planter = false;
														while (reader.ReadNextMemberKey())
														{
															if (reader.MemberKey == CardMemberKey.CardSuit)
															{
																suit = (CardSuit)reader.ReadValueAsInt32();
															}
															else if (reader.MemberKey == CardMemberKey.CardValue)
															{
																value = (CardValue)reader.ReadValueAsInt32();
															}
															else if (reader.MemberKey == CardMemberKey.DeckIndex)
															{
																deckIndex = reader.ReadValueAsInt32();
															}
															else if (reader.MemberKey == CardMemberKey.CollectibleId)
															{
																collectibleId = (CollectibleId)reader.ReadValueAsInt32();
															}
															else if (reader.MemberKey == CardMemberKey.IsWild)
															{
																wild = reader.ReadValueAsBoolean();
															}
															else if (reader.MemberKey == CardMemberKey.IsFaceDown)
															{
																faceDown = reader.ReadValueAsBoolean();
															}
															else if (reader.MemberKey == CardMemberKey.IsBlocker)
															{
																blocker = reader.ReadValueAsBoolean();
															}
															else if (reader.MemberKey == CardMemberKey.IsPlanter)
															{
																planter = reader.ReadValueAsBoolean();
															}
														}
														reader.ReadEndObject(); // Card

														var card = new Card(suit, value, collectibleId);
														card.DeckIndex = deckIndex;
														card.IsWild = wild;
														card.IsFaceDown = faceDown;
														card.IsBlocker = blocker;
														card.IsPlanter = planter;
														cards.Add(card);

														// A single zero is enough to treat the whole save as
														// lacking deck indexes; once the flag is cleared,
														// later cards are not checked.
														if (deckIndicesValid)
														{
															if (deckIndex == 0)
															{
																// A zero deck index means the saved game has no deck ids in it
																deckIndicesValid = false;
															}
														}
													}
												}
												reader.ReadEndArray(); // Cards
											}
										}
											
									}
									reader.ReadEndObject(); // Stack

									// Cards are added bottom first, matching the order WriteTo
									// wrote them.
									var restoreStack = new CardStack(stackType, stackIndex);
									foreach (var card in cards)
									{
										restoreStack.Add(card);
									}
									stacks.Add(restoreStack);
								}
							}
							reader.ReadEndArray(); // Stacks

							game = CardGame.Restore(gameParameters, seed, stacks, 
								collectibleCardCounts, isPerfect, hintLevel);
							// Marks that the board already shows the result of every saved move,
							// so the replay below must only record the moves and not perform them.
							stackStateValid = true;
						}
					}
				}
				reader.ReadEndObject(); // Game

				// With no stack array, the board is generated from the seed and collectible ids,
				// and the saved moves are then played for real to reach the saved position.
				if (game == null)
				{
					// No cards were stored, so just generate a new game
					game = CardGame.Create(gameParameters);
					game.Generate(seed, collectibleCardCounts?.ToArray());
				}

				// NOTE: We don't care whetther or not the game is perfect, since the
				// restored stack state is what determines the game state.
				if (moves != null)
				{
					// Rebuilds WriteTo's stack numbering from the new board: completed 0, then the
					// playing stacks, the free cells and the stock. A saved id outside this range
					// throws KeyNotFoundException.
					var stackLookup = new Dictionary<int, CardStack>();
					var stackIdValue = 0;
					var board = game.Board;
					stackLookup[stackIdValue++] = board.CompletedStack;
					foreach (var card in board.PlayingStacks)
					{
						stackLookup[stackIdValue++] = card;
					}
					foreach (var card in board.FreeCells)
					{
						stackLookup[stackIdValue++] = card;
					}
					stackLookup[stackIdValue++] = board.StockStack;

					foreach (var moveData in moves)
					{
						List<CardStack> sources = null;
						// A move saved without source ids gets an empty sources list, because
						// SourceStackIds starts as an empty list.
						if (moveData.SourceStackIds != null)
						{
							sources = new List<CardStack>(moveData.SourceStackIds.Count);
							foreach (var stackId in moveData.SourceStackIds)
							{
								sources.Add(stackLookup[stackId]);
							}
						}
						CardStack destination = null;
						if (moveData.DestinationStackId != null)
						{
							destination = stackLookup[moveData.DestinationStackId.Value];
						}
						var move = CardMove.FromReader(moveData.MoveType, sources, moveData.SourceStackIndexes, moveData.SourceOptions, destination, moveData.CardCount);
						// The choice is made once for all moves: with restored stacks every move
						// is only recorded, otherwise each one is played on the generated layout
						// in saved order.
						if (stackStateValid)
						{
							// Do the move without changing the stacks
							game.RestoreMove(move);
						}
						else
						{
							// Redo the move
							game.Move(move, false);
						}
					}
					// Applied only after every move is in the history, and only when moves were
					// saved.
					game.RestoreRedoCount(redoCount);

					// Deck indexes are filled in after the replay so that SetCardDeckIds can undo
					// through the full history back to the starting layout.
					if (!deckIndicesValid)
					{
						// This is an older saved game, so figure out the deck ids from the replayed game
						this.SetCardDeckIds(game);
					}
				}
			}

			return game;
		}

		/// <summary>
		/// Copies deck indexes onto the cards of a game whose save had none. It undoes every move
		/// to reach the starting layout, generates a new game with the same parameters and seed,
		/// and pairs the cards by their position in Board.AllCards, so the copy is only right when
		/// both layouts match card for card. Afterwards it redoes as many moves as it undid, which
		/// returns the game to the position it had.
		/// </summary>
		private void SetCardDeckIds(CardGame cardGame)
		{
			var undoCount = 0;
			while (cardGame.CanUndo)
			{
				cardGame.Undo();
				undoCount++;
			}
			var newGame = CardGame.Create(cardGame.Parameters);
			// No collectible ids are passed, because only the deck indexes of the new cards are
			// used.
			newGame.Generate(cardGame.Seed, null);
			using (var gameCardEnumerator = cardGame.Board.AllCards.GetEnumerator())
			using (var newCardEnumerator = newGame.Board.AllCards.GetEnumerator())
			{
				while (gameCardEnumerator.MoveNext())
				{
					// If the fresh game runs out of cards first, the layouts cannot be paired and
					// the method throws; extra cards in the fresh game are ignored.
					if (!newCardEnumerator.MoveNext())
					{
						throw new InvalidOperationException();
					}
					gameCardEnumerator.Current.DeckIndex = newCardEnumerator.Current.DeckIndex;
				}
			}
			for (var i = 0; i < undoCount; i++)
			{
				cardGame.Redo();
			}
		}
	}
}
