/*
 * Describes one journey level by its game parameters, seed and optional stored solution bytes. It
 * is read and written through IObjectReader and IObjectWriter using small integer member keys.
 * ReadFrom builds parameters with CardGameParameters.Create only when a match-size member is
 * present; otherwise it returns an instance without parameters. WriteTo emits the parameter
 * members only when GameParameters is set.
 */
using System;
using NorreTo.Serialization;

namespace MatchSolitaire.Model
{
    public sealed class JourneyLevelInfo
    {
        /// <summary>
        /// Shared instance without parameters. Its GameParameters is null, so the MatchSize,
        /// SuitCount, DeckCount and GameType properties throw NullReferenceException on it.
        /// </summary>
        public static readonly JourneyLevelInfo Empty = new JourneyLevelInfo();

        public CardGameParameters GameParameters;
        public Int32 Seed;
        public Byte[] Solution;

        private JourneyLevelInfo()
        {
        }

        /// <summary>
        /// Parameters are required, while the solution may stay null.
        /// </summary>
        internal JourneyLevelInfo(CardGameParameters gameParameters, Int32 seed, Byte[] solution = null)
        {
            if (null == gameParameters)
            {
                throw new ArgumentNullException(nameof(gameParameters));
            }

            GameParameters = gameParameters;
            Seed = seed;
            Solution = solution;
        }

        public Int32 MatchSize
        {
            get { return GameParameters.MatchSize; }
        }

        public Int32 SuitCount
        {
            get { return GameParameters.SuitCount; }
        }

        public Int32 DeckCount
        {
            get { return GameParameters.DeckCount; }
        }

        public GameType GameType
        {
            get { return GameParameters.GameType; }
        }

        /// <summary>
        /// No separator is placed between the identifier text and the seed.
        /// </summary>
        public override String ToString()
        {
            return FormattableString.Invariant($"{GameParameters.ToString(CardGameParametersFormat.Identifier)}{Seed}");
        }

        /// <summary>
        /// Wire keys for each member. Changing a value stops data written with the other value from
        /// being read into that member.
        /// </summary>
        private static class MemberKey
        {
            public const Int32 MatchSize = 1;
            public const Int32 SuitCount = 2;
            public const Int32 DeckCount = 3;
            public const Int32 GameType = 5;
            public const Int32 Seed = 6;
            public const Int32 Solution = 7;
        }

        public static JourneyLevelInfo ReadFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            JourneyLevelInfo result;
            // When ReadStartObject returns false, no members are read and a new instance without
            // parameters is returned.
            if (reader.ReadStartObject())
            {
                Int32 matchSize = 0;
                Int32 suitCount = 0;
                Int32 deckCount = 0;
                Int32 seed = 0;
                GameType gameType = GameType.Open;
                Byte[] gameStart = null;
                // Only the MatchSize member sets this; without it, the other values read here are
                // discarded.
                Boolean hasParameters = false;

                while (reader.ReadNextMemberKey())
                {
                    if (reader.MemberKey == MemberKey.MatchSize)
                    {
                        matchSize = reader.ReadValueAsInt32();
                        hasParameters = true;
                    }
                    else if (reader.MemberKey == MemberKey.SuitCount)
                    {
                        suitCount = reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == MemberKey.DeckCount)
                    {
                        deckCount = reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == MemberKey.GameType)
                    {
                        gameType = (GameType)reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == MemberKey.Seed)
                    {
                        seed = reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == MemberKey.Solution)
                    {
                        gameStart = reader.ReadValueAsBytes(8192);
                    }
                }

                reader.ReadEndObject();
                // A new instance is returned rather than the Empty singleton, so an empty result
                // cannot be detected by reference comparison with Empty.
                result = hasParameters
                    ? new JourneyLevelInfo(CardGameParameters.Create(matchSize, suitCount, deckCount, gameType), seed, gameStart)
                    : new JourneyLevelInfo();
            }
            else
            {
                result = new JourneyLevelInfo();
            }

            return result;
        }

        /// <summary>
        /// Seed and Solution are written even when GameParameters is null. ReadFrom needs MatchSize
        /// to keep them, so such an instance reads back with seed 0 and no solution.
        /// </summary>
        public void WriteTo(IObjectWriter writer)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.WriteStartObject();

            if (GameParameters != null)
            {
                writer.WriteMember(MemberKey.MatchSize, MatchSize);
                writer.WriteMember(MemberKey.SuitCount, SuitCount);
                writer.WriteMember(MemberKey.DeckCount, DeckCount);
                writer.WriteMember(MemberKey.GameType, (Int32)GameType);
            }
            writer.WriteMember(MemberKey.Seed, Seed);
            writer.WriteMember(MemberKey.Solution, Solution);

            writer.WriteEndObject();
        }
    }
}
