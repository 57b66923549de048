/*
 * Derives hints for a journey level from its stored solution, which SolutionEncoding decodes into
 * a move list. TryFindNextMatch replays that solution on a freshly built copy of the level and
 * records, in order, the deck indexes of the cards each match takes. It then picks the first
 * recorded match whose cards are not all in the played game's completed stack. The public methods
 * use that match to highlight cards, report a hint level, or rewind the game and replay the
 * solution up to it. Two caches, each keyed on the played game's reference, keep the decoded moves
 * and the recorded matches between calls.
 */
using NorreTo.Diagnostics;
using MatchSolitaire.Model;
using System;
using System.Collections.Generic;
using System.Text;

namespace MatchSolitaire.ViewModel
{
    public sealed class HintGenerator
    {
        /// <summary>
        /// Decoded solution moves, reused only while the same game instance is passed in and
        /// replaced when a different game arrives.
        /// </summary>
        private CardGame _cachedSolutionMovesGame;
        private List<CardMove> _cachedSolutionMoves;

        /// <summary>
        /// Recorded matches, keyed the same way; they are computed on a separate copy of the level
        /// but stored against the played game.
        /// </summary>
        private CardGame _cachedSolutionMatchesGame;
        private List<SolutionMatch> _cachedSolutionMatches;

        public HintGenerator()
        {
        }

        public string HighlightedValueName { get; private set; }

        public HintMode HintMode { get; set; }

        /// <summary>
        /// Builds the level fresh from its parameters and seed, and BuildHint replays the whole
        /// solution on that copy, so no game in play is touched.
        /// </summary>
        public string GetHint(JourneyLevel journeyLevel)
        {
            var game = CardGame.Create(journeyLevel.GameParameters);
            game.Generate(journeyLevel.Seed, null);
            var moves = SolutionEncoding.Default.FromBytes(game, journeyLevel.SolutionBytes);
            var hintBuilder = new StringBuilder();
            BuildHint(game, moves, hintBuilder);
            return hintBuilder.ToString();
        }

        /// <summary>
        /// Returns the next match's zero-based index plus 2, so the first match gives 2 and the
        /// fourth gives 5; 0 means no next match was found.
        /// </summary>
        public int GetNextHintLevel(JourneyLevel journeyLevel, CardGame game)
        {
            int result = 0;

            TryFindNextMatch(journeyLevel, game, out var nextMatch);
            if (nextMatch != null)
            {
                result = nextMatch.MatchIndex + 2;
            }

            return result;
        }

        /// <summary>
        /// Returns the moves leading up to, but not including, the next match, after rewinding the
        /// game and applying every earlier solution move to it; the result is empty when no next
        /// match is found.
        /// </summary>
        public IEnumerable<CardMove> GetMovesToNextMatch(JourneyLevel journeyLevel, CardGame game, Action undoAction)
        {
            var result = new List<CardMove>();

            TryFindNextMatch(journeyLevel, game, out var nextMatch);
            if (nextMatch != null)
            {
                // Undo any moves that the player has made that we don't already know about
                while (game.CanUndo)
                {
                    undoAction();
                }

                // Play out the solution, extracting the moves we are interested in
                List<CardMove> solutionMoves;
                // Decoding happens after the rewind, against the game in its starting position,
                // and the list is kept for later calls on the same game.
                if (object.ReferenceEquals(game, _cachedSolutionMovesGame) 
                    && _cachedSolutionMoves != null)
                {
                    solutionMoves = _cachedSolutionMoves;
                }
                else
                {
                    solutionMoves = new List<CardMove>(
                        SolutionEncoding.Default.FromBytes(game, journeyLevel.SolutionBytes));

                    _cachedSolutionMovesGame = game;
                    _cachedSolutionMoves = solutionMoves;
                }

                // Example: with next match index 2 over [a, M, b, M, c, d, M], the moves a, M, b
                // and M are applied to the game, capture turns on after the second M, c and d are
                // returned, and the third M ends the loop.
                int matchCount = 0;
                // Index 0 means no match comes before the target, so capturing starts with the
                // very first move.
                bool capture = (nextMatch.MatchIndex == 0);

                foreach (var move in solutionMoves)
                {
                    if (move.MoveType == CardMoveType.Match)
                    {
                        matchCount++;

                        if (matchCount > nextMatch.MatchIndex)
                        {
                            // Exit now so that the game doesn't commit the current match.
                            break;
                        }
                    }

                    if (capture)
                    {
                        result.Add(move);
                    }
                    else
                    {
                        game.Move(move);
                    }

                    // Checked after the move is handled, so the match that reaches the count is
                    // still applied and capture begins with the move after it.
                    if (matchCount == nextMatch.MatchIndex)
                    {
                        capture = true;
                    }
                }

                // Make the cards visible.
                foreach (var stack in game.Board.AllStacks)
                {
                    // Cards in the completed stack are hidden and every other card that has a view
                    // is shown.
                    bool isCardVisible = !object.ReferenceEquals(stack, game.Board.CompletedStack);
                    foreach (var card in stack.Cards)
                    {
                        if (card.View != null)
                        {
                            card.View.IsVisible = isCardVisible;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// When no next match is found, the existing highlights and HighlightedValueName stay as
        /// they were.
        /// </summary>
        public void HighlightNextMatch(JourneyLevel journeyLevel, CardGame game)
        {
            // Highlight the cards that we will next solve
            if (TryFindNextMatch(journeyLevel, game, out var nextMatch))
            {
                this.HighlightedValueName = nextMatch.CardValueName;

                // Every card is set, so highlights from an earlier hint are cleared in the same
                // pass.
                foreach (var card in game.Board.AllCards)
                {
                    if (nextMatch.Contains(card.DeckIndex))
                    {
                        card.View.IsHint = true;
                    }
                    else
                    {
                        card.View.IsHint = false;
                    }
                }
            }
        }

        /// <summary>
        /// HighlightedValueName keeps the last highlighted value.
        /// </summary>
        public void ClearHighlights(CardGame game)
        {
            foreach (var card in game.Board.AllCards)
            {
                card.View.IsHint = false;
            }
        }

        /// <summary>
        /// Fails when the level, the game or the solution is missing; a missing solution is also
        /// traced.
        /// </summary>
        private bool TryFindNextMatch(JourneyLevel journeyLevel, CardGame game, out SolutionMatch nextMatch)
        {
            nextMatch = null;

            if (journeyLevel == null)
            {
                return false;
            }

            if (game == null)
            {
                return false;
            }

            if (journeyLevel.SolutionBytes == null)
            {
                Trace.Write(1891661407u, FormattableString.Invariant($"Missing solution for {journeyLevel.ToString()}"));
                return false;
            }

            List<SolutionMatch> matches;
            if (object.ReferenceEquals(game, _cachedSolutionMatchesGame)
                && _cachedSolutionMatches != null)
            {
                matches = _cachedSolutionMatches;
            }
            else
            {
                CardGame solvableGame;
                // Levels 1 to 3 are rebuilt from the fixed tutorial deals, as
                // JourneyLevel.GenerateGame does, and later levels from their parameters and seed
                // with no collectibles, so the solution replays without touching the played game.
                if (journeyLevel.LevelIndex == 1)
                {
                    solvableGame = TutorialGame.CreateGameLevel1();
                }
                else if (journeyLevel.LevelIndex == 2)
                {
                    solvableGame = TutorialGame.CreateGameLevel2();
                }
                else if (journeyLevel.LevelIndex == 3)
                {
                    solvableGame = TutorialGame.CreateGameLevel3();
                }
                else
                {
                    solvableGame = CardGame.Create(journeyLevel.GameParameters);
                    solvableGame.Generate(journeyLevel.Seed, null);
                }

                var moves = SolutionEncoding.Default.FromBytes(solvableGame, journeyLevel.SolutionBytes);

                if (!TryGetSolutionMatches(solvableGame, moves, out matches))
                {
                    return false;
                }

                // Stored against the played game, not solvableGame, so later calls with the same
                // game reuse it.
                _cachedSolutionMatchesGame = game;
                _cachedSolutionMatches = matches;
            }

            var deckIndexes = new List<int>();
            // A DeckIndex of 0 in the completed stack ends the search with no match, the same
            // value TryGetSolutionMatches rejects.
            foreach (var card in game.Board.CompletedStack.Cards)
            {
                if (card.DeckIndex == 0)
                {
                    return false;
                }
                deckIndexes.Add(card.DeckIndex);
            }

            // Matches are checked in solution order, and the first with any card missing from the
            // completed stack is next: if A and B are fully in the stack and one of C's cards is
            // not, C is returned.
            foreach (var match in matches)
            {
                foreach (var deckIndex in match.DeckIndexes)
                {
                    if (!deckIndexes.Contains(deckIndex))
                    {
                        nextMatch = match;
                        break;
                    }
                }

                if (nextMatch != null)
                {
                    break;
                }
            }

            return nextMatch != null;
        }

        /// <summary>
        /// Replays the moves on the given game, changing it, and for each match records the deck
        /// index of every source stack's top card; MatchIndex is the match's position, starting at
        /// 0.
        /// </summary>
        private bool TryGetSolutionMatches(CardGame game, IEnumerable<CardMove> moves, out List<SolutionMatch> matches)
        {
            matches = new List<SolutionMatch>(game.DeckCount);

            foreach (var move in moves)
            {
                if (move.MoveType == CardMoveType.Match)
                {
                    var deckIndexes = new int[move.Sources.Count];
                    for (int i = 0; i < move.Sources.Count; i++)
                    {
                        int deckIndex = move.Sources[i].TopCard.DeckIndex;
                        if (deckIndex == 0)
                        {
                            // We have revealed a card (e.g encountered a face-down card in tableau)
                            return false;
                        }
                        deckIndexes[i] = deckIndex;
                    }

                    var match = new SolutionMatch()
                    {
                        MatchIndex = matches.Count,
                        CardValueName = Card.GetValueName(move.Sources[0].TopCard.Value),
                        DeckIndexes = deckIndexes,
                    };
                    matches.Add(match);
                }

                // Applied after recording, so the top cards read above are the ones present before
                // the match.
                game.Move(move);
            }

            return true;
        }

        /// <summary>
        /// Applies each move and, after each match, appends the value name of the completed stack's
        /// new top card; names are joined by hyphens, so three matches give three names and two
        /// hyphens.
        /// </summary>
        private void BuildHint(CardGame game, IEnumerable<CardMove> moves, StringBuilder hintBuilder)
        {
            hintBuilder.Clear();

            foreach (var move in moves)
            {
                game.Move(move);
                if (move.MoveType == CardMoveType.Match)
                {
                    if (hintBuilder.Length != 0)
                    {
                        hintBuilder.Append('-');
                    }

                    var value = game.Board.CompletedStack.TopCard.Value;
                    hintBuilder.Append(Card.GetValueName(value));
                }
            }
        }

        /// <summary>
        /// One recorded match from the solution: its position, the value name of its cards and
        /// their deck indexes.
        /// </summary>
        private sealed class SolutionMatch
        {
            public int MatchIndex;
            public string CardValueName;
            public int[] DeckIndexes;

            /// <summary>
            /// Linear search; a null DeckIndexes array contains nothing.
            /// </summary>
            public bool Contains(int deckIndex)
            {
                bool result = false;
                if (DeckIndexes != null)
                {
                    foreach (var index in DeckIndexes)
                    {
                        if (index == deckIndex)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                return result;
            }
        }
    }
}
