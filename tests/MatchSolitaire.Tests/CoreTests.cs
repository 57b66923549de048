/*
 * Unit tests for the card game model and the portable binary serializer. Deal builds a small
 * seeded game that the rule, solver and save tests play through CardGame's Move, Undo and Redo,
 * and the save test writes that game with CardGameReaderWriter and reads it back from the same
 * stream. The serializer test writes a hand-built object, then reads it while leaving members and
 * array values unread, with a CountingInspector on each side tallying the bytes it is shown.
 */
using System.Collections.Generic;
using MemoryStream = System.IO.MemoryStream;
using System.Linq;
using MatchSolitaire.Model;
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;
using Xunit;

namespace MatchSolitaire.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// The parameters never change (a two-card match on a one-suit micro deck), so tests differ
        /// only by seed, and the same seed lays out the same deal, as the first test checks.
        /// </summary>
        private static CardGame Deal(int seed)
        {
            var game = CardGame.Create(CardGameParameters.Create(MatchType.Match2, SuitType.OneSuit, DeckType.MicroDeck));
            game.Generate(seed, null);
            return game;
        }

        /// <summary>
        /// Adds up the size of every content chunk the writer or reader reports, so the total can
        /// be compared with the stream's length.
        /// </summary>
        private sealed class CountingInspector : ISerializationInspector
        {
            public int Count;

            public void AddContent(byte[] bytes, int offset, int count)
            {
                Count += count;
            }
        }

        [Fact]
        public void DealFromSeedPlaysByTheRules()
        {
            var game = Deal(1234);
            Assert.Equal(game.ToString(), Deal(1234).ToString());
            Assert.NotEqual(game.ToString(), Deal(4321).ToString());

            var stacks = game.Board.PlayingStacks.Where(s => s.Count > 0).ToList();
            // Picks two distinct non-empty stacks whose top cards do not match, so sending them to
            // the completed stack must be refused.
            var pair = (from a in stacks from b in stacks where a != b && !game.Matches(a.TopCard, b.TopCard) select new List<CardStack> { a, b }).First();
            Assert.False(game.Move(CardMove.Move(pair, game.Board.CompletedStack)));

            var match = game.EnumerateUniqueMoves().First(m => m.MoveType == CardMoveType.Match);
            Assert.True(game.Move(match));
            Assert.Equal(1, game.MatchesCompleteCount);

            var move = game.EnumerateUniqueMoves().First(m => m.MoveType == CardMoveType.Move);
            // Keeps the card object itself, so Assert.Same shows the move carried that very card
            // and Undo put it back.
            var card = move.Sources[0].TopCard;
            Assert.True(game.Move(move));
            Assert.Same(card, move.Destination.TopCard);
            // The match played above counts too, so one match plus one move gives 2.
            Assert.Equal(2, game.MoveCount);

            // Undo and Redo each return the same move instance that was played.
            Assert.Same(move, game.Undo());
            Assert.Same(card, move.Sources[0].TopCard);
            Assert.Same(move, game.Redo());
            Assert.Same(card, move.Destination.TopCard);
            Assert.False(game.IsComplete);
        }

        [Fact]
        public void SolverWinsSmallDeal()
        {
            var game = Deal(77);
            var solver = new GameSolver();
            solver.SetSolverParameters(game.Parameters);

            Assert.True(solver.Solve(game));
            Assert.True(game.IsComplete);
            Assert.Equal(0, game.MatchesRemainingCount);

            // A solve leaves its moves in the history, so one undo makes the game incomplete
            // again.
            game.Undo();
            Assert.False(game.IsComplete);
            game.Redo();
            Assert.True(game.IsComplete);

            // Searching on past the first solution keeps the shortest one found.
            var again = Deal(77);
            solver.MaxSolutionCount = 2;
            Assert.True(solver.Solve(again));
            // For seed 77 the second solution found is shorter than the first, so the comparison
            // is strict.
            Assert.True(again.MoveCount < game.MoveCount);
        }

        [Fact]
        public void SavedGameReadsBack()
        {
            var game = Deal(99);
            game.Move(game.EnumerateUniqueMoves().First(m => m.MoveType == CardMoveType.Match));
            game.Move(game.EnumerateUniqueMoves().First());
            // After the match, one more move and this undo, the history holds MoveCount 1 and
            // RedoCount 1, which the restored game must keep.
            game.Undo();

            var stream = new MemoryStream();
            new CardGameReaderWriter().WriteTo(game, new PortableBinaryObjectWriter(stream), true);
            stream.Position = 0;
            var restored = new CardGameReaderWriter().ReadFrom(new PortableBinaryObjectReader(stream));

            Assert.Equal(game.ToString(), restored.ToString());
            Assert.Equal(99, restored.Seed);
            Assert.Equal(1, restored.MoveCount);
            Assert.Equal(1, restored.RedoCount);
            restored.Undo();
            // Undoing on both games gives the same layout, so the saved history replays like the
            // live one.
            game.Undo();
            Assert.Equal(game.ToString(), restored.ToString());
        }

        [Fact]
        public void ReaderSkipsUnreadValuesAndStopsAtTheObjectEnd()
        {
            var stream = new MemoryStream();
            var writer = new PortableBinaryObjectWriter(stream) { Inspector = new CountingInspector() };
            writer.WriteStartObject();
            writer.WriteStartMember(1);
            writer.WriteStartObject();
            // Member 1 holds a nested object with a 300-byte array and a mixed array, all of which
            // the reader later skips.
            writer.WriteMember(1, new byte[300]);
            writer.WriteStartMember(2);
            writer.WriteStartArray();
            writer.WriteValue(-100000L);
            writer.WriteValue(1.5f);
            writer.WriteEndArray();
            writer.WriteEndMember();
            writer.WriteEndObject();
            writer.WriteEndMember();
            writer.WriteStartMember(2);
            writer.WriteStartArray();
            writer.WriteValue("skipped");
            writer.WriteValue("read");
            writer.WriteEndArray();
            writer.WriteEndMember();
            writer.WriteMember(3, ulong.MaxValue);
            writer.WriteMember(4, (string)null);
            writer.WriteEndObject();
            // This is the stream length at the object's end; the null value written after it is
            // counted as well, so the writer's tally is one more.
            var length = stream.Length;
            writer.WriteNullValue();
            Assert.Equal(length + 1, ((CountingInspector)writer.Inspector).Count);

            stream.Position = 0;
            var reader = new PortableBinaryObjectReader(stream) { Inspector = new CountingInspector() };
            Assert.True(reader.ReadStartObject());
            // The first call lands on member 1, and calling again without reading its value skips
            // the whole nested object.
            Assert.True(reader.ReadNextMemberKey());
            Assert.True(reader.ReadNextMemberKey());
            Assert.Equal(2, reader.MemberKey);
            Assert.True(reader.ReadStartArray());
            // The first move passes over the value "skipped" without reading it, and the second
            // lands on "read".
            Assert.True(reader.MoveToNextArrayValue());
            Assert.True(reader.MoveToNextArrayValue());
            Assert.Equal("read", reader.ReadValueAsString(10));
            Assert.False(reader.MoveToNextArrayValue());
            reader.ReadEndArray();
            Assert.True(reader.ReadNextMemberKey());
            Assert.Equal(3, reader.MemberKey);
            Assert.Equal(ulong.MaxValue, reader.ReadValueAsUInt64());
            Assert.True(reader.ReadNextMemberKey());
            Assert.Null(reader.ReadValueAsString(10));
            // At the object's end it returns false, and a repeated call stays there without
            // reading past the object, as the stream position shows.
            Assert.False(reader.ReadNextMemberKey());
            Assert.False(reader.ReadNextMemberKey());
            Assert.Equal(length, stream.Position);
            reader.ReadEndObject();
            // The reader's tally equals the object's length, so skipped bytes are reported to the
            // inspector as well.
            Assert.Equal(length, ((CountingInspector)reader.Inspector).Count);
            // The next value is the null written after the object, so no object starts there.
            Assert.False(reader.ReadStartObject());
        }

        [Fact]
        public void JourneyLevelFromContentPlaysItsStoredSolutionToAWin()
        {
            JourneyLevelInfo level;
            using (var stream = Microsoft.Xna.Framework.TitleContainer.OpenStream("Content/Data/journey_1.pbon"))
            {
                Assert.True(new JourneyReaderWriter().TryReadAt(stream, 41, out level));
            }

            var game = CardGame.Create(level.GameParameters);
            game.Generate(level.Seed, null);
            // The stored solution is decoded against the newly generated game, and each move must
            // be legal and together they must end in a win.
            foreach (var move in SolutionEncoding.Default.FromBytes(game, level.Solution))
            {
                Assert.True(game.Move(move));
            }

            Assert.True(game.IsComplete);
        }
    }
}
