/*
 * Converts between a list of card moves and two compact encodings: a nibble-packed byte array and
 * a readable character string. Both encodings map each playing stack and free cell to one symbol,
 * write a plain move as source then destination, and write a match as a marker followed by its
 * source stacks. Both also write a deal as a marker and collapse repeats of one stack-to-stack
 * move into a run count. Encoding from a CardGame walks its moves and board; decoding needs the
 * game again to turn symbols back into its stacks and to size deals. Two further methods translate
 * string to bytes and back using a fixed seven-stack layout.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MatchSolitaire.Model
{
	public sealed class SolutionEncoding
	{
		/// <summary>
		/// The class has no instance fields, so this one shared instance serves every caller.
		/// </summary>
		public static readonly SolutionEncoding Default = new SolutionEncoding();

		private SolutionEncoding()
		{
		}

		#region Private Format 2 Definition
		#region CharEncodedMoveType Definition
		/// <summary>
		/// Provides the definition of Format 2: A string format.
		/// Stacks are encoded with ASCII characters starting with '1'-'9'
		/// for stacks 0-8 and 'a'-'i' for the freecells.
		/// 
		/// When Move-to-foundation is the next move, a '*' is encoded as the first char
		/// followed by the stacks of the match.
		/// 
		/// When a Deal is the next move, a '+' is encoded.
		/// When a run of identical moves is encountered, the run length is encoded
		/// between a ':' and an 'x', i.e. :6x means the previous move is repeated for
		/// a total of 6 moves.
		/// </summary>
		private static class CharEncodedMoveType
		{
			public const char FirstStack = '1';
			public const char FirstFreecell = 'a';
			public const int MaxStackCount = 9;
			public const char Match = '*';
			public const char Deal = '+';
			/// <summary>
			/// The count is written in decimal digits between the markers, so a run of twelve
			/// appears as ":12x".
			/// </summary>
			public const char RunStart = ':';
			public const char RunEnd = 'x';
		}
		#endregion
		#endregion

		#region Public Members
		/// <summary>
		/// Walks the nibbles in order; the first nibble of each token picks its kind. A null array
		/// gives an empty list, but a null game throws first. A nibble with no stack mapped to it
		/// throws KeyNotFoundException from the dictionary lookup.
		/// </summary>
		public IEnumerable<CardMove> FromBytes(CardGame game, byte[] bytes)
		{
			if (game == null)
				throw new ArgumentNullException(nameof(game));

			var allMoves = new List<CardMove>();
			if (bytes == null)
				return allMoves;

			var board = game.Board;
			// Free cells start at code 7, and codes 14 and 15 are markers. That leaves room for at
			// most seven playing stacks and seven free cells.
			if (board.PlayingStacks.Length > ByteEncodedMoveType.MaxColumnCount || board.FreeCells.Length > ByteEncodedMoveType.MaxColumnCount)
				throw new NotSupportedException(); // Encoding only provides values to encode stacks 0-6.

			var stackDictionary = new Dictionary<int, CardStack>();
			for (int i = 0; i < board.PlayingStacks.Length; i++)
				stackDictionary[i] = board.PlayingStacks[i];
			for (int i = 0; i < board.FreeCells.Length; i++)
				stackDictionary[ByteEncodedMoveType.FirstFreecell + i] = board.FreeCells[i];

			var nibbles = new NibbleList(bytes);
			var enumerator = nibbles.GetEnumerator();
			var completedStacks = new List<CardStack>(16);
			// Each deal takes at most ColumnCount cards from what is left. With ColumnCount 7 and
			// a starting stock of 10, the first deal is 7 cards and the second is 3.
			int remainingDealCount = game.StartingStockCount;
			CardMove lastMove = null;
			while (enumerator.MoveNext())
			{
				var code = enumerator.Current;
				// A match is followed by exactly MatchSize stack codes, which become the sources
				// of one move onto the completed stack.
				if (code == ByteEncodedMoveType.Match)
				{
					completedStacks.Clear();
					for (int m = 0; m < game.MatchSize; m++)
					{
						enumerator.MoveNext();
						completedStacks.Add(stackDictionary[enumerator.Current]);
					}
					allMoves.Add(CardMove.Move(completedStacks, game.Board.CompletedStack));
				}
				else if (code == ByteEncodedMoveType.Extended)
				{
					enumerator.MoveNext();

					byte extendedType = enumerator.Current;
					if (extendedType == ExtendedByteEncodedMoveType.Deal)
					{
						int dealCount = Math.Min(game.ColumnCount, remainingDealCount);
						allMoves.Add(CardMove.Deal(dealCount));
						remainingDealCount -= dealCount;
					}
					else if ((extendedType == ExtendedByteEncodedMoveType.RunLength1) || (extendedType == ExtendedByteEncodedMoveType.RunLength2))
					{
						enumerator.MoveNext();
						int repeatCount = enumerator.Current;
						// The two-nibble form puts the high nibble first: nibbles 1 then 4 give (1
						// << 4) | 4 = 20.
						if (extendedType == ExtendedByteEncodedMoveType.RunLength2)
						{
							enumerator.MoveNext();
							repeatCount = (repeatCount << 4) | enumerator.Current;
						}
						// lastMove is set only by plain moves, so a run repeats the latest
						// stack-to-stack move.
						for (int r = 1; r < repeatCount; r++) // Start from 1 because the first move was already performed
							allMoves.Add(lastMove);
					}
					else
					{
						throw new NotSupportedException(); // Unknown type
					}
				}
				else
				{
					// Any other nibble is a source stack code, and the nibble after it is the
					// destination.
					var source = stackDictionary[enumerator.Current];
					enumerator.MoveNext();
					var destination = stackDictionary[enumerator.Current];
					lastMove = CardMove.Move(source, destination);
					allMoves.Add(lastMove);
				}
			}

			return allMoves;
		}

		/// <summary>
		/// With no moves given, the game's own move history is encoded. The same stack-count limit
		/// as decoding applies, since codes 14 and 15 must stay free.
		/// </summary>
		public byte[] ToBytes(CardGame game, IEnumerable<CardMove> moves = null)
		{
			if (game == null)
				throw new ArgumentNullException(nameof(game));

			// Just to be safe, check for too many stacks
			var board = game.Board;
			if (board.PlayingStacks.Length > ByteEncodedMoveType.MaxColumnCount || board.FreeCells.Length > ByteEncodedMoveType.MaxColumnCount)
				throw new NotSupportedException(); // Encoding only provides values to encode stacks 0-6.

			if (moves == null)
				moves = game.GetMovesEnumerator();

			var stackDictionary = new Dictionary<CardStack, int>();
			for (int i = 0; i < board.PlayingStacks.Length; i++)
				stackDictionary[board.PlayingStacks[i]] = i;
			for (int i = 0; i < board.FreeCells.Length; i++)
				stackDictionary[board.FreeCells[i]] = ByteEncodedMoveType.FirstFreecell + i;

			var encodedMoves = new NibbleList();
			CardMove lastMove = null;
			int lastMoveRunCount = 0;
			// A plain move that repeats the previous plain move is not written; it only bumps
			// lastMoveRunCount. When the run breaks, the total is known and is flushed. For
			// example, 1→2 three times then 3→4 writes 0,1 then F,1,3 then 2,3.
			foreach (var move in moves)
			{
				if (lastMove != null) 
				{
					if ((move.MoveType == CardMoveType.Move) && (move.MoveType == lastMove.MoveType) && (move.Sources[0] == lastMove.Sources[0]) && (move.Destination == lastMove.Destination))
					{
						lastMoveRunCount++;
					}
					else if (lastMoveRunCount > 0)
					{
						lastMoveRunCount++; // Between 1 and 2^8 moves
						EncodeRunCountBytes(encodedMoves, stackDictionary, lastMove, lastMoveRunCount);
						lastMoveRunCount = 0;
					}
				}

				if (move.MoveType == CardMoveType.Move)
				{
					// While a run is active, the repeat is counted instead of written.
					if(lastMoveRunCount == 0)
					{
						encodedMoves.Add(stackDictionary[move.Sources[0]]);
						encodedMoves.Add(stackDictionary[move.Destination]);
					}
				}
				else if (move.MoveType == CardMoveType.Match)
				{
					encodedMoves.Add(ByteEncodedMoveType.Match);
					foreach (var stack in move.Sources)
						encodedMoves.Add(stackDictionary[stack]);
				}
				else if (move.MoveType == CardMoveType.Deal)
				{
					encodedMoves.Add(ByteEncodedMoveType.Extended);
					encodedMoves.Add(ExtendedByteEncodedMoveType.Deal);
				}
				else
				{
					// We don't get here assuming that all move types have been considered.
					throw new NotSupportedException();
				}

				lastMove = move;
			} // end-foreach-move

			// A run still open after the last move is flushed here, otherwise trailing repeats
			// would be lost.
			if (lastMoveRunCount > 0)
			{
				lastMoveRunCount++; // Between 1 and 2^8 moves
				EncodeRunCountBytes(encodedMoves, stackDictionary, lastMove, lastMoveRunCount);
				lastMoveRunCount = 0;
			}

			// NibbleList.ToBytes sets the reserved first nibble so decoding can tell whether the
			// last byte's low nibble is padding.
			return encodedMoves.ToBytes();
		}

		public string ToString(CardGame game, IEnumerable<CardMove> moves = null, bool includeWhitespace = false)
		{
			var encodedMoves = new StringBuilder();
			return ToString(encodedMoves, game, moves, includeWhitespace);
		}

		/// <summary>
		/// The supplied builder is cleared and reused, so its earlier contents are replaced. Stacks
		/// map to '1'-'9' and free cells to 'a'-'i'.
		/// </summary>
		internal string ToString(StringBuilder encodedMoves, CardGame game, IEnumerable<CardMove> moves = null, bool includeWhitespace = false)
		{
			if (encodedMoves == null)
				throw new ArgumentNullException(nameof(encodedMoves));
			if (game == null)
				throw new ArgumentNullException(nameof(game));

			encodedMoves.Clear();

			// Just to be safe, check for too many stacks
			var board = game.Board;
			if (board.PlayingStacks.Length > 9 || board.FreeCells.Length > 9)
				throw new NotSupportedException(); // Format only supports (a-i) and (1-9).

			if (moves == null)
				moves = game.GetMovesEnumerator();

			var stackDictionary = new Dictionary<CardStack, char>();
			for (int i = 0; i < board.PlayingStacks.Length; i++)
				stackDictionary[board.PlayingStacks[i]] = (char)(CharEncodedMoveType.FirstStack + i);
			for (int i = 0; i < board.FreeCells.Length; i++)
				stackDictionary[board.FreeCells[i]] = (char)(CharEncodedMoveType.FirstFreecell + i);

			CardMove lastMove = null;
			int lastMoveRunCount = 0;
			foreach (var move in moves)
			{
				if (lastMove != null)
				{
					if ((move.MoveType == CardMoveType.Move) && (move.MoveType == lastMove.MoveType) && (move.Sources[0] == lastMove.Sources[0]) && (move.Destination == lastMove.Destination))
					{
						lastMoveRunCount++;
					}
					else if (lastMoveRunCount > 0)
					{
						lastMoveRunCount++; // Between 1 and 2^8 moves
						EncodeRunCountString(encodedMoves, stackDictionary, lastMove, lastMoveRunCount, includeWhitespace);
						lastMoveRunCount = 0;
					}
				}

				// With whitespace on, a space goes before each written token except the first and
				// except repeats absorbed into a run. Three moves 1→2 then 3→4 give "12:3x 34".
				if ((lastMoveRunCount == 0) && includeWhitespace && (encodedMoves.Length != 0))
					encodedMoves.Append(' ');
				
				if (move.MoveType == CardMoveType.Move)
				{
					if (lastMoveRunCount == 0)
					{
						encodedMoves.Append(stackDictionary[move.Sources[0]]);
						encodedMoves.Append(stackDictionary[move.Destination]);
					}
				}
				else if (move.MoveType == CardMoveType.Match)
				{
					encodedMoves.Append(CharEncodedMoveType.Match);
					foreach (var stack in move.Sources)
						encodedMoves.Append(stackDictionary[stack]);
				}
				else if (move.MoveType == CardMoveType.Deal)
				{
					encodedMoves.Append(CharEncodedMoveType.Deal);
				}
				else
				{
					// We don't get here assuming that all move types have been considered.
					throw new NotSupportedException();
				}

				lastMove = move;
			} // end-foreach-move

			if (lastMoveRunCount > 0)
			{
				lastMoveRunCount++; // Between 1 and 2^8 moves
				EncodeRunCountString(encodedMoves, stackDictionary, lastMove, lastMoveRunCount, includeWhitespace);
				lastMoveRunCount = 0;
			}

			return encodedMoves.ToString();
		}

		/// <summary>
		/// A total of 2 repeats the move as an ordinary token, with its own leading space. Longer
		/// runs append ":Nx" directly after the move they repeat, with no space.
		/// </summary>
		private static void EncodeRunCountString(StringBuilder encodedMoves, Dictionary<CardStack, char> stackDictionary, CardMove previousMove, int runCount, bool includeWhitespace)
		{
			if (runCount <= 2)
			{
				if (includeWhitespace)
					encodedMoves.Append(' ');
				encodedMoves.Append(stackDictionary[previousMove.Sources[0]]);
				encodedMoves.Append(stackDictionary[previousMove.Destination]);
			}
			else
			{
				encodedMoves.Append(CharEncodedMoveType.RunStart);
				encodedMoves.Append(runCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
				encodedMoves.Append(CharEncodedMoveType.RunEnd);
			}
		}
		private void EncodeRunCountBytes(NibbleList encodedMoves, Dictionary<CardStack, int> stackDictionary, CardMove previousMove, int runCount)
		{
			if (runCount <= 2)
			{
				encodedMoves.Add(stackDictionary[previousMove.Sources[0]]);
				encodedMoves.Add(stackDictionary[previousMove.Destination]);
			}
			else
			{
				EncodeRunCountBytes(encodedMoves, runCount);
			}
		}

		/// <summary>
		/// Writes a run as the Extended marker, then one count nibble for counts up to 15 or two
		/// nibbles up to 255. 20 becomes F,2,1,4; 15 becomes F,1,F; a count over 255 throws.
		/// </summary>
		private void EncodeRunCountBytes(NibbleList encodedMoves, int runCount)
		{
			encodedMoves.Add(ByteEncodedMoveType.Extended);
			if (runCount <= 15)
			{
				encodedMoves.Add(ExtendedByteEncodedMoveType.RunLength1);
				encodedMoves.Add(runCount);
			}
			else if (runCount <= 255)
			{
				encodedMoves.Add(ExtendedByteEncodedMoveType.RunLength2);
				encodedMoves.Add(runCount >> 4);
				encodedMoves.Add(runCount & 0x0F);
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Converts the string form straight to bytes without a game, using a fixed layout of seven
		/// stacks '1'-'7' (codes 0-6) and seven free cells 'a'-'g' (codes 7-13). Any other stack
		/// character throws KeyNotFoundException. Whitespace is skipped.
		/// </summary>
		public byte[] ToBytes(int matchSize, string solution)
		{
			if (solution == null)
				return null;

			var stackDictionary = new Dictionary<char, int>();
			for (int i = 0; i < 7; i++)
				stackDictionary[(char)(CharEncodedMoveType.FirstStack + i)] = i;
			for (int i = 0; i < 7; i++)
				stackDictionary[(char)(CharEncodedMoveType.FirstFreecell + i)] = ByteEncodedMoveType.FirstFreecell + i;

			var tokenEnumerator = new StringTokenEnumerator(solution);
			var encodedMoves = new NibbleList();

			var tempBuilder = new StringBuilder();
			while (tokenEnumerator.MoveNext())
			{
				if (char.IsWhiteSpace(tokenEnumerator.Current))
					continue;
				if (tokenEnumerator.Current == CharEncodedMoveType.Match)
				{
					encodedMoves.Add(ByteEncodedMoveType.Match);
					for (int i = 0; i < matchSize; i++)
					{
						tokenEnumerator.MoveNext();
						encodedMoves.Add(stackDictionary[tokenEnumerator.Current]);
					}
				}
				else if (tokenEnumerator.Current == CharEncodedMoveType.Deal)
				{
					encodedMoves.Add(ByteEncodedMoveType.Extended);
					encodedMoves.Add(ExtendedByteEncodedMoveType.Deal);
				}
				else if (tokenEnumerator.Current == CharEncodedMoveType.RunStart)
				{
					tempBuilder.Clear();
					while (tokenEnumerator.MoveNext())
					{
						if (tokenEnumerator.Current == CharEncodedMoveType.RunEnd)
						{
							// The digits between ':' and 'x' are parsed and always written in the
							// extended run form, even for a count of 1 or 2.
							int repeatCount = int.Parse(tempBuilder.ToString());
							EncodeRunCountBytes(encodedMoves, repeatCount);
							break;
						}
						tempBuilder.Append(tokenEnumerator.Current);
					}
				}
				else
				{
					encodedMoves.Add(stackDictionary[tokenEnumerator.Current]);
					tokenEnumerator.MoveNext();
					encodedMoves.Add(stackDictionary[tokenEnumerator.Current]);
				}
			} // end-foreach-token

			return encodedMoves.ToBytes();
		}

		/// <summary>
		/// Inverse of the string-to-bytes conversion with the same fixed seven-stack layout. Run
		/// codes are written back as ":Nx" rather than expanded into moves.
		/// </summary>
		public string ToString(int matchSize, byte[] solution)
		{
			if (solution == null)
				return null;

			var stackDictionary = new Dictionary<int, char>();
			for (int i = 0; i < 7; i++)
				stackDictionary[i] = (char)(CharEncodedMoveType.FirstStack + i);
			for (int i = 0; i < 7; i++)
				stackDictionary[ByteEncodedMoveType.FirstFreecell + i] = (char)(CharEncodedMoveType.FirstFreecell + i);

			var nibbles = new NibbleList(solution);
			var enumerator = nibbles.GetEnumerator();
			var encodedMoves = new StringBuilder();
			while (enumerator.MoveNext())
			{
				var code = enumerator.Current;
				if (code == ByteEncodedMoveType.Match)
				{
					encodedMoves.Append(CharEncodedMoveType.Match);
					for (int m = 0; m < matchSize; m++)
					{
						enumerator.MoveNext();
						encodedMoves.Append(stackDictionary[enumerator.Current]);
					}
				}
				else if (code == ByteEncodedMoveType.Extended)
				{
					enumerator.MoveNext();

					byte extendedType = enumerator.Current;
					if (extendedType == ExtendedByteEncodedMoveType.Deal)
					{
						encodedMoves.Append(CharEncodedMoveType.Deal);
					}
					else if ((extendedType == ExtendedByteEncodedMoveType.RunLength1) || (extendedType == ExtendedByteEncodedMoveType.RunLength2))
					{
						enumerator.MoveNext();
						int repeatCount = enumerator.Current;
						if (extendedType == ExtendedByteEncodedMoveType.RunLength2)
						{
							enumerator.MoveNext();
							repeatCount = (repeatCount << 4) | enumerator.Current;
						}
						encodedMoves.Append(CharEncodedMoveType.RunStart);
						encodedMoves.Append(repeatCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
						encodedMoves.Append(CharEncodedMoveType.RunEnd);
					}
				}
				else
				{
					encodedMoves.Append(stackDictionary[enumerator.Current]);
					enumerator.MoveNext();
					encodedMoves.Append(stackDictionary[enumerator.Current]);
				}
			}

			return encodedMoves.ToString();
		}

		/// <summary>
		/// Decodes the string form against the game's stacks, mirroring FromBytes. A null string
		/// gives an empty list; whitespace between tokens is ignored.
		/// </summary>
		public IEnumerable<CardMove> FromString(CardGame game, string solutionString)
		{
			if (game == null)
				throw new ArgumentNullException(nameof(game));

			var allMoves = new List<CardMove>();
			if (solutionString == null)
				return allMoves;

			// Just to be safe, check for too many stacks
			var board = game.Board;
			if (board.PlayingStacks.Length > 9 || board.FreeCells.Length > 9)
				throw new NotSupportedException(); // Format only supports (a-i) and (1-9).

			var stackDictionary = new Dictionary<char, CardStack>();
			for (int i = 0; i < board.PlayingStacks.Length; i++)
				stackDictionary[(char)(CharEncodedMoveType.FirstStack + i)] = board.PlayingStacks[i];
			for (int i = 0; i < board.FreeCells.Length; i++)
				stackDictionary[(char)(CharEncodedMoveType.FirstFreecell + i)] = board.FreeCells[i];

			var tokenEnumerator = new StringTokenEnumerator(solutionString);
			var completedStacks = new List<CardStack>(16);
			int remainingDealCount = game.StartingStockCount;
			var tempBuilder = new StringBuilder();
			while (tokenEnumerator.MoveNext())
			{
				if (char.IsWhiteSpace(tokenEnumerator.Current))
					continue;

				var token = tokenEnumerator.Current;
				if (token == CharEncodedMoveType.Match)
				{
					completedStacks.Clear();
					for (int m = 0; m < game.MatchSize; m++)
					{
						tokenEnumerator.MoveNext();
						completedStacks.Add(stackDictionary[tokenEnumerator.Current]);
					}
					allMoves.Add(CardMove.Move(completedStacks, game.Board.CompletedStack));
				}
				else if (token == CharEncodedMoveType.Deal)
				{
					int dealCount = Math.Min(game.ColumnCount, remainingDealCount);
					allMoves.Add(CardMove.Deal(dealCount));
					remainingDealCount -= dealCount;
				}
				else if (token == CharEncodedMoveType.RunStart)
				{
					tempBuilder.Clear();
					while (tokenEnumerator.MoveNext())
					{
						if (tokenEnumerator.Current == CharEncodedMoveType.RunEnd)
						{
							// Take the last move and repeat it the specified number of times
							var moveToRepeat = allMoves[allMoves.Count - 1];
							int repeatCount = int.Parse(tempBuilder.ToString());
							for (int r = 1; r < repeatCount; r++) // Start from 1 because the move has already been performed
								allMoves.Add(moveToRepeat);
							break;
						}
						else
						{
							tempBuilder.Append(tokenEnumerator.Current);
						}
					}
				}
				else
				{
					var source = stackDictionary[tokenEnumerator.Current];
					tokenEnumerator.MoveNext();
					var destination = stackDictionary[tokenEnumerator.Current];
					allMoves.Add(CardMove.Move(source, destination));
				}
			}

			return allMoves;
		}
		#endregion

		#region Private Helpers
		#region NibbleList Class
		/// <summary>
		/// Packs 4-bit values two per byte, high nibble first. The high nibble of byte 0 is
		/// reserved as a parity flag, so value n lives at nibble position n + 1. For example, three
		/// values a, b, c are stored as bytes [flag a][b c].
		/// </summary>
		sealed class NibbleList : IEnumerable<byte>
		{
			List<byte> _bytes;
			int _count;

			const int ReservedNibbleCount = 1;

			public NibbleList()
			{
				_bytes = new List<byte>();
				_count = 0;
			}

			public NibbleList(IEnumerable<byte> bytes)
			{
				if (bytes == null)
					throw new ArgumentNullException(nameof(bytes));

				_bytes = new List<byte>(bytes);
				if (_bytes.Count > 0)
				{
					// Every nibble except the reserved one holds a value unless the flag is 0,
					// which marks the last low nibble as padding. Two bytes with flag 1 give 2 * 2
					// - 1 = 3 values; with flag 0 they give 2.
					_count = _bytes.Count * 2 - 1;
					if ((_bytes[0] >> 4) == 0) // Is first nibble reserved
						_count--;
				}
			}

			public int Count { get { return _count; } }

			/// <summary>
			/// position = _count + 1. The first value fills the low nibble of a new byte 0. An even
			/// position starts a new byte in its high nibble, and an odd position is ORed into the
			/// low nibble of byte position / 2. Values above 15 are rejected.
			/// </summary>
			public void Add(int value)
			{
				if (value > 15)
					throw new ArgumentOutOfRangeException(nameof(value));

				var index = _count + 1 ;
				if (_bytes.Count == 0)
				{
					_bytes.Add((byte)value);
				}
				else if ((index % 2) == 0)
				{
					// We know the value won't be higher than 15 so we can
					// put it directly on the end
					_bytes.Add((byte)(value << 4));
				}
				else
				{
					// We know the value won't be higher than 15 so we can or
					// it into the empty lower nibble
					_bytes[index / 2] |= (byte)value;
				}
				_count++;
			}

			/// <summary>
			/// Shifts past the reserved nibble; odd positions read a low nibble and even positions
			/// a high one. Value 2 is position 3, the low nibble of byte 1.
			/// </summary>
			public byte GetAt(int index)
			{
				if (index < 0 || index >= _count)
					throw new ArgumentOutOfRangeException(nameof(index));

				// Move index over
				index += 1;

				var value = _bytes[index / 2];
				byte @byte;
				if ((index % 2) == 1)
				{
					@byte = (byte)(value & 0x0F);
				}
				else
				{
					@byte = (byte)(value >> 4);
				}
				return @byte;
			}

			public void Clear()
			{
				_bytes.Clear();
				_count = 0;
			}

			#region Enumerators
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				for (int i = 0; i < _count; i++)
				{
					yield return GetAt(i);
				}
			}

			public IEnumerator<byte> GetEnumerator()
			{
				for (int i = 0; i < _count; i++)
				{
					yield return GetAt(i);
				}
			}
			#endregion

			/// <summary>
			/// Writes 1 into the reserved nibble when the value count is odd and 0 when it is even,
			/// keeping the low nibble of byte 0. An empty list returns an empty array.
			/// </summary>
			public byte[] ToBytes()
			{
				var bytes = _bytes.ToArray();
				if (bytes.Length > 0)
				{
					int value = ((_count % 2) == 0) ? 0 : 1;
					bytes[0] = (byte)((bytes[0] & 0x0F) | (value << 4));
				}
				return bytes;
			}
		}
		#endregion
		#region StringTokenEnumerator Class
		/// <summary>
		/// A character cursor over the string, starting before the first character. Reading Current
		/// before MoveNext or after the end throws from the string indexer.
		/// </summary>
		sealed class StringTokenEnumerator : IEnumerator<char>
		{
			string _value;
			int _index;

			public StringTokenEnumerator(string value)
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				_value = value;
				_index = -1;
			}

			public char Current { get { return _value[_index]; } }

			object System.Collections.IEnumerator.Current { get { return _value[_index]; } }

			public void Dispose()
			{
			}

			public bool MoveNext()
			{
				_index++;
				return (_index < _value.Length);
			}

			public void Reset()
			{
				_index = -1;
			}
		}
		#endregion
		#region ByteEncodedMoveType Class
		/// <summary>
		/// Stack codes 0-6 and free cell codes 7-13 share the nibble range with the two marker
		/// codes, 14 and 15.
		/// </summary>
		static class ByteEncodedMoveType
		{
			public const int FirstStack = 0;
			public const int FirstFreecell = 0x07;
			public const int MaxColumnCount = 7;
			public const int Match = 0xE;
			public const int Extended = 0xF;
		}
		#endregion
		#region ExtendedByteEncodedMoveType Class
		/// <summary>
		/// The nibble after Extended picks one of these subtypes. A run subtype is followed by one
		/// or two count nibbles, and a deal has none.
		/// </summary>
		static class ExtendedByteEncodedMoveType
		{
			public const int Deal = 0x00;
			public const int RunLength1 = 0x01;
			public const int RunLength2 = 0x02;
		}
		#endregion
		#endregion
	}
}
