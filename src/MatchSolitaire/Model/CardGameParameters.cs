/*
 * Holds an immutable, validated set of solitaire settings: match size, suit count, deck count,
 * column count and a game-type flag set. Settings can be built from raw integers, from enum
 * choices or from a compact text such as "3x2x10+", and written to and read from a keyed object
 * stream. Every path ends in the private constructor, which enforces the ranges. When no column
 * count is given, GetColumnCount derives one from the other settings. ToString and TryParse share
 * the text layout, so an Identifier string parses back to an equal instance.
 */
using System;
using System.Text;

using NorreTo.Serialization;

namespace MatchSolitaire.Model
{
    public sealed class CardGameParameters : IEquatable<CardGameParameters>
    {
        /// <summary>
        /// These are const, so their values are copied into calling code at compile time; callers
        /// must be recompiled to see a change.
        /// </summary>
        public const MatchType DefaultMatchType = MatchType.Match3;
        public const DeckType DefaultDeckType = DeckType.HalfDeck;
        public const SuitType DefaultSuitType = SuitType.OneSuit;
        public const GameType DefaultGameType = GameType.Open;

        /// <summary>
        /// All five fields are readonly and set only by the constructor, so hash code and equality
        /// stay stable for the object's lifetime.
        /// </summary>
        public readonly int MatchSize;
        public readonly int DeckCount;
        public readonly int SuitCount;
        /// <summary>
        /// This may differ from the count GetColumnCount would derive, because callers and parsed
        /// text can supply their own.
        /// </summary>
        public readonly int ColumnCount;
        public readonly GameType GameType;

        private CardGameParameters(int matchSize, int suitCount, int deckCount, int columnCount, GameType gameType)
        {
            if (matchSize < 2 || matchSize > 4)
                throw new ArgumentOutOfRangeException("matchSize");
            // More suits than the match size is allowed only with 26 or more decks, the count
            // DoubleDeck maps to. For example, size 2, suits 3 and 13 decks throws.
            if (suitCount < 1 || suitCount > 4 || (suitCount > matchSize && deckCount < 26))
                throw new ArgumentOutOfRangeException("suitCount");
            if (deckCount < 1)
                throw new ArgumentOutOfRangeException("deckCount");
            if (!IsValidType(gameType))
                throw new ArgumentOutOfRangeException("gameType");
            if (columnCount <= 0)
                throw new ArgumentOutOfRangeException("columnCount");

            MatchSize = matchSize;
            SuitCount = suitCount;
            DeckCount = deckCount;
            ColumnCount = columnCount;
            GameType = gameType;
        }

        public static CardGameParameters Create(int matchSize, int suitCount, int deckCount, int columnCount, GameType gameType)
        {
            // Zero or a negative count means "derive it", so the constructor's own positive-count
            // check only rejects bad counts from other callers.
            if (columnCount <= 0)
                columnCount = GetColumnCount(matchSize, suitCount, deckCount, gameType);
            return new CardGameParameters(matchSize, suitCount, deckCount, columnCount, gameType);
        }

        public static CardGameParameters Create(int matchSize, int suitCount, int deckCount, GameType gameType = GameType.Open)
        {
            return Create(matchSize, suitCount, deckCount, 0, gameType);
        }

        public static CardGameParameters Create(MatchType matchType, SuitType suitType, DeckType deckType, GameType gameType = GameType.Open)
        {
            if (!IsValidType(matchType))
                throw new ArgumentOutOfRangeException("matchType");
            if (!IsValidType(suitType))
                throw new ArgumentOutOfRangeException("suitType");
            if (!IsValidType(deckType))
                throw new ArgumentOutOfRangeException("deckType");
            if (!IsValidType(gameType))
                throw new ArgumentOutOfRangeException("gameType");

            // Validation above runs first because the Get helpers throw a plain Exception, not
            // ArgumentOutOfRangeException, on values outside their tables.
            int matchSize = GetMatchSize(matchType);
            int suitCount = GetSuitCount(suitType);
            int deckCount = GetDeckCount(deckType);
            int columnCount = GetColumnCount(matchSize, suitCount, deckCount, gameType);
            return new CardGameParameters(matchSize, suitCount, deckCount, columnCount, gameType);
        }

        public static bool TryParse(string s, out CardGameParameters result)
        {
            int seed;
            return TryParse(s, out result, out seed);
        }

        /// <summary>
        /// Reads match, suits and decks separated by 'x' or 'X', then an optional column count,
        /// game-type letters and an optional trailing seed. Trace "4x3x13-h42": 4, 3 and 13 are
        /// read; '-' is not a separator, so columns stay 0; '-' and 'h' give Closed|HalfDeal; '4'
        /// stops the letters and the seed becomes 42. Columns are then derived as 6. Any failure
        /// leaves result null and seed 0.
        /// </summary>
        public static bool TryParse(string s, out CardGameParameters result, out int seed)
        {
            result = null;
            seed = 0;

            StringParser parser = new StringParser(s);

            int matchSize;
            if (!parser.TryGetInteger(out matchSize))
                return false;

            if (!parser.TryGetSeparator())
                return false;

            int suitCount;
            if (!parser.TryGetInteger(out suitCount))
                return false;

            if (!parser.TryGetSeparator())
                return false;

            int deckCount;
            if (!parser.TryGetInteger(out deckCount))
                return false;

            int columnCount = 0;
            // A separator must be followed by digits, so "3x2x10x" fails. Without a separator the
            // column count stays 0 and Create derives it.
            if (parser.TryGetSeparator() && !parser.TryGetInteger(out columnCount))
                return false;

            GameType gameType;
            if (!parser.TryGetGameType(out gameType))
                return false;

            // The seed is optional; if no digits follow, it stays 0 and parsing still succeeds.
            parser.TryGetInteger(out seed);

            // Range errors from the constructor are turned into a false return, so callers only
            // see the bool.
            try { result = Create(matchSize, suitCount, deckCount, columnCount, gameType); }
            catch { return false; }

            return true;
        }

        public static bool TryValidateParameters(MatchType matchType, SuitType suitType, DeckType deckType, GameType gameType)
        {
            bool valid = IsValidType(matchType);
            if (valid) valid = IsValidType(suitType);
            // This check runs before the deck type is validated, so it guards GetDeckCount with
            // its own IsValidType call to avoid the helper throwing. Match2 with ThreeSuits passes
            // only with DoubleDeck.
            if (valid) valid = GetSuitCount(suitType) <= GetMatchSize(matchType) || (IsValidType(deckType) && GetDeckCount(deckType) >= 26);
            if (valid) valid = IsValidType(deckType);
            if (valid) valid = IsValidType(gameType);
            return valid;
        }

        public static bool IsValidType(MatchType matchType)
        {
            return matchType >= MatchType.Match2 && matchType <= MatchType.Match4;
        }

        private static int GetMatchSize(MatchType matchType)
        {
            // The enum's numeric value is used directly as the match size, so it must fall in the
            // 2 to 4 range the constructor enforces.
            return (int)matchType;
        } 

        public static bool IsValidType(DeckType deckType)
        {
            return deckType >= DeckType.MicroDeck && deckType <= DeckType.DoubleDeck;
        } 

        private static int GetDeckCount(DeckType deckType)
        {
            if (deckType == DeckType.MicroDeck) return 5;
            else if (deckType == DeckType.MiniDeck) return 8;
            else if (deckType == DeckType.HalfDeck) return 10;
            else if (deckType == DeckType.FullDeck) return 13;
            else if (deckType == DeckType.DoubleDeck) return 26;
            throw new Exception("Unexpected suit count.");
        }

        public static bool IsValidType(SuitType suitType)
        {
            return suitType >= SuitType.OneSuit && suitType <= SuitType.FourSuits;
        }

        private static int GetSuitCount(SuitType suitType)
        {
            if (suitType == SuitType.OneSuit) return 1;
            else if (suitType == SuitType.TwoSuits) return 2;
            else if (suitType == SuitType.ThreeSuits) return 3;
            else if (suitType == SuitType.FourSuits) return 4;
            throw new Exception("Unexpected suit count.");
        }

        public static bool IsValidType(GameType gameType)
        {
            // Accepts any integer from 0 through 31 inclusive, so combined flags pass as long as
            // the total stays in range.
            return ((int)gameType >= 0) && ((int)gameType <= 31);
        }

        private static int GetColumnCount(int matchSize, int suitCount, int deckCount, GameType gameType)
        {
            // Rules are checked top to bottom, and the first match wins. For example, size 3,
            // suits 4 and 26 decks, not closed, skips the first two branches and reaches the
            // size-3 branch, giving 6.
            if (suitCount == 1 || deckCount <= 8)
            {
                // One suit or mini decks
                return (matchSize == 4) ? 5 : 4;
            }
            else if (suitCount == 2 || gameType.HasFlag(GameType.Closed))
            {
                if (matchSize == 4) return 6;
                else if (matchSize == 3) return 5;
                else return 4;
            }
            else if (matchSize == 4)
            {
                // With size 4, three suits at up to 13 decks get 6 columns; four suits, or three
                // suits with 26 decks, get 7.
                if (suitCount == 3 && deckCount <= 13) return 6;
                else return 7;
            }
            else if (matchSize == 3)
            {
                if (suitCount == 4 && deckCount >= 26) return 6;
                else return 5;
            }
            else
            {
                return 4;
            }
        }

        /// <summary>
        /// Letters come out in a fixed order h, b, a, p, so equal flag sets always give the same
        /// text. Identifier form always ends in '+' or '-' to mark open or closed. Display form
        /// adds 'c' only when closed.
        /// </summary>
        private static string GetGameTypeString(GameType gameType, bool isIdentifier)
        {
            StringBuilder sb = new StringBuilder();

            if (gameType.HasFlag(GameType.HalfDeal)) sb.Append('h');
            if (gameType.HasFlag(GameType.Blockers)) sb.Append('b');
            if (gameType.HasFlag(GameType.ItemCollect)) sb.Append('a');
            if (gameType.HasFlag(GameType.Planters)) sb.Append('p');

            if (gameType.HasFlag(GameType.Closed))
            {
                if (isIdentifier) sb.Append('-');
                else sb.Append('c');
            }
            else
            {
                if (isIdentifier) sb.Append('+');
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            return ToString(CardGameParametersFormat.Identifier);
        }

        public string ToString(CardGameParametersFormat format)
        {
            string s;
            if (format == CardGameParametersFormat.Identifier)
            {
                // The Identifier form always includes the column count. TryParse therefore reads
                // back exactly this value instead of deriving one.
                s = FormattableString.Invariant(
                    $"{MatchSize}x{SuitCount}x{DeckCount}x{ColumnCount}{GetGameTypeString(GameType, true)}");
            }
            else
            {
                // Display form omits the column count when it equals the derived default, since
                // TryParse derives the same value when it is absent. For example, 3x1x10 with 4
                // columns prints "3x1x10".
                if (GetColumnCount(MatchSize, SuitCount, DeckCount, GameType) == ColumnCount)
                {
                    s = FormattableString.Invariant(
                        $"{MatchSize}x{SuitCount}x{DeckCount}{GetGameTypeString(GameType, false)}");
                }
                else
                {
                    s = FormattableString.Invariant(
                        $"{MatchSize}x{SuitCount}x{DeckCount}x{ColumnCount}{GetGameTypeString(GameType, false)}");
                }

                // Link format puts a fixed string in front of the display text.
                if (format == CardGameParametersFormat.Link)
                    s = "https://cardgame.example/play/" + s;
            }

            return s;
        }

        public override int GetHashCode()
        {
            // Each field is folded in with multiply-by-23-and-add, starting from 17. Unchecked
            // lets the arithmetic wrap instead of throwing on overflow.
            int hashCode = 17;
            unchecked
            {
                hashCode = hashCode * 23 + MatchSize;
                hashCode = hashCode * 23 + SuitCount;
                hashCode = hashCode * 23 + DeckCount;
                hashCode = hashCode * 23 + ColumnCount;
                hashCode = hashCode * 23 + (int)GameType;
            }
            return hashCode;
        }

        public override bool Equals(object other)
        {
            return Equals(other as CardGameParameters);
        }

        public bool Equals(CardGameParameters other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The type is sealed, so a non-null other that reaches this check is already a
            // CardGameParameters.
            if (GetType() != other.GetType())
                return false;

            return MatchSize == other.MatchSize && SuitCount == other.SuitCount &&
                DeckCount == other.DeckCount && ColumnCount == other.ColumnCount &&
                GameType == other.GameType;
        }

        public static bool operator ==(CardGameParameters lhs, CardGameParameters rhs)
        {
            // Null is handled here because calling Equals on a null left side would throw. Two
            // nulls count as equal.
            if (lhs is null)
            {
                if (rhs is null) return true;
                else return false;
            }
            return lhs.Equals(rhs);
        }

        public static bool operator !=(CardGameParameters lhs, CardGameParameters rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// These integers are the keys stored by WriteTo and matched by ReadFrom. Changing one
        /// makes previously written data read back with that member left at 0.
        /// </summary>
        private static class MemberKey
        {
            public const int MatchSize = 1;
            public const int SuitCount = 2;
            public const int DeckCount = 3;
            public const int ColumnCount = 4;
            public const int GameType = 5;
        }

        private sealed class StringParser
        {
            /// <summary>
            /// _charIndex points at the last consumed character, so it starts at -1 and the next
            /// character to read is always at _charIndex + 1.
            /// </summary>
            private string _stringValue;
            private int _charIndex;

            public StringParser(string value)
            {
                _stringValue = value;
                _charIndex = -1;
            }

            /// <summary>
            /// Reads consecutive ASCII digits and returns false if none were present. A run of
            /// digits long enough to exceed int wraps instead of throwing.
            /// </summary>
            public bool TryGetInteger(out int value)
            {
                bool anyDigit = false;
                value = 0;

                char c;
                while (TryPeekNext(out c) && c >= '0' && c <= '9')
                {
                    if (!anyDigit) anyDigit = true;
                    value = value * 10 + (c - '0');
                    MoveNext();
                }

                return anyDigit;
            }

            /// <summary>
            /// Consumes at most one 'x' or 'X' and leaves any other character for the next reader.
            /// </summary>
            public bool TryGetSeparator()
            {
                bool found = false;

                char c;
                if (TryPeekNext(out c))
                {
                    if (c == 'x' || c == 'X')
                    {
                        found = true;
                        MoveNext();
                    }
                }

                return found;
            }

            /// <summary>
            /// Letters add flags, and '+', '#', space and tab are skipped. A digit stops the loop
            /// without being consumed, so TryGetInteger can read it as the seed. Any other
            /// character makes the whole parse fail. An empty tail yields Open and succeeds.
            /// </summary>
            public bool TryGetGameType(out GameType value)
            {
                bool valid = true;
                value = GameType.Open;

                char c;
                while (TryPeekNext(out c))
                {
                    if (c == '+' || c == '#' || c == ' ' || c == '\t')
                    {
                        // ignore
                    }
                    else if (c == '-' || c == 'c' || c == 'C')
                    {
                        // '-', 'c' and 'C' all mean closed, so both the Identifier and display
                        // forms parse.
                        value |= GameType.Closed;
                    }
                    else if (c == 'h' || c == 'H')
                    {
                        value |= GameType.HalfDeal;
                    }
                    else if (c == 'b' || c == 'B')
                    {
                        value |= GameType.Blockers;
                    }
                    else if (c == 'p' || c == 'P')
                    {
                        value |= GameType.Planters;
                    }
                    else if (c == 'a' || c == 'A')
                    {
                        value |= GameType.ItemCollect;
                    }
                    else if (c >= '0' && c <= '9')
                    {
                        // probably the seed
                        break;
                    }
                    else
                    {
                        valid = false;
                        break;
                    }

                    MoveNext();
                }

                return valid;
            }

            /// <summary>
            /// Looks ahead without consuming, and returns false with '\0' for a null string, an
            /// empty string or the end of the text.
            /// </summary>
            private bool TryPeekNext(out char c)
            {
                c = '\0';

                if (_stringValue == null || _stringValue.Length == 0)
                    return false;

                if ((_charIndex + 1) >= _stringValue.Length)
                    return false;

                c = _stringValue[_charIndex + 1];
                return true;
            }

            /// <summary>
            /// Callers only call this after a successful peek, so the bounds check never decides
            /// their control flow.
            /// </summary>
            private bool MoveNext()
            {
                if (_stringValue == null || _stringValue.Length == 0)
                    return false;

                ++_charIndex;
                if (_charIndex >= _stringValue.Length)
                    return false;

                return true;
            }
        }

        public static CardGameParameters ReadFrom(IObjectReader reader)
        {
            if (reader is null)
                throw new ArgumentNullException(nameof(reader));

            CardGameParameters value = null;
            // If the reader does not start an object, the method returns null instead of throwing.
            if (reader.ReadStartObject())
            {
                int matchSize = 0;
                int suitCount = 0;
                int deckCount = 0;
                int columnCount = 0;
                GameType gameType = GameType.Open;

                // Members may arrive in any order. Any member that is absent keeps 0, which the
                // constructor rejects as a match size or suit count.
                while (reader.ReadNextMemberKey())
                {
                    if (reader.MemberKey == MemberKey.MatchSize) matchSize = reader.ReadValueAsInt32();
                    else if (reader.MemberKey == MemberKey.SuitCount) suitCount = reader.ReadValueAsInt32();
                    else if (reader.MemberKey == MemberKey.DeckCount) deckCount = reader.ReadValueAsInt32();
                    else if (reader.MemberKey == MemberKey.ColumnCount) columnCount = reader.ReadValueAsInt32();
                    else if (reader.MemberKey == MemberKey.GameType) gameType = (GameType)reader.ReadValueAsInt32();
                }

                reader.ReadEndObject();

                // This calls the constructor directly rather than Create, so a stored column count
                // of 0 is not derived and throws.
                value = new CardGameParameters(matchSize, suitCount, deckCount, columnCount, gameType);
            }

            return value;
        }

        public void WriteTo(IObjectWriter writer)
        {
            if (writer is null)
                throw new ArgumentNullException(nameof(writer));

            writer.WriteStartObject();

            writer.WriteMember(MemberKey.MatchSize, MatchSize);
            writer.WriteMember(MemberKey.SuitCount, SuitCount);
            writer.WriteMember(MemberKey.DeckCount, DeckCount);
            writer.WriteMember(MemberKey.ColumnCount, ColumnCount);
            // The game type is stored as its integer value, and ReadFrom casts it back. The
            // constructor then checks it against the 0 to 31 range.
            writer.WriteMember(MemberKey.GameType, (int)GameType);

            writer.WriteEndObject();
        }
    }
}
