/*
 * Plays real deals through the PlayScene by tapping, dragging and long-pressing at positions that
 * are converted into viewport coordinates. The fixture first starts a deal with StartDeal or
 * StartJourney, and the helpers then map points given in play-area (or menu) coordinates with
 * ToViewportPosition. The tests read results back from the static Deal and Journey.Main: collected
 * matches, moves, undo and redo, power-up counts and the game-over view.
 */
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Game;
using Xunit;
using static MatchSolitaire.Tests.GameFixture;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// The real game in play: the player's taps and drags reach the scene as GameBase dispatches them.
    /// </summary>
    [Collection("Game")]
    public class PlayTests
    {
        private readonly GameFixture _fixture;

        public PlayTests(GameFixture fixture)
        {
            _fixture = fixture;
        }


        /// <summary>
        /// Deal is read on every call, so after a new deal the index refers to the new board.
        /// </summary>
        private static CardStack Column(int index) => Deal.Board.PlayingStacks[index];

        [Fact]
        public void JourneyLevelStartsFromTheMainPage()
        {
            _fixture.StartJourney();
            // The started level is the journey's current level, and a freshly started deal is not
            // yet complete.
            Assert.Equal(Journey.Main.CurrentLevelIndex, Field<JourneyLevel>(PlayArea, "_journeyLevel").LevelIndex);
            Assert.False(Deal.IsComplete);
        }

        [Fact]
        public void TappingMatchingTopCardsCollectsThemUntilTheGameIsOver()
        {
            _fixture.StartDeal();

            // The aces on top of columns 0, 2 and 3, then the twos, then the threes (column 2 holds one of each).
            for (var match = 0; match < 3; match++)
            {
                var remaining = Deal.MatchesRemainingCount;
                // Each round collects every top card that has the same value as column 2's top
                // card.
                var value = Column(2).TopCard.Value;
                foreach (var stack in Deal.Board.PlayingStacks)
                {
                    if (stack.TopCard != null && stack.TopCard.Value == value)
                    {
                        _fixture.TapCard(stack.TopCard);
                    }
                }

                // Each round removes one match and adds three cards to the completed stack, giving
                // 3, 6 and then 9 cards.
                Assert.Equal(remaining - 1, Deal.MatchesRemainingCount);
                Assert.Equal(3 * (match + 1), Deal.Board.CompletedStack.Count);
            }

            Assert.True(Deal.IsComplete);
            var gameOverView = Field<GameOverView>(PlayArea, "_gameOverView");
            // The game-over view is expected to appear within 1200 steps of the last match.
            Assert.True(_fixture.StepUntil(() => gameOverView.Visible, 1200));
        }

        [Fact]
        public void DraggingACardMovesItOnlyWhereTheRulesAllowAndUndoBringsItBack()
        {
            _fixture.StartDeal();
            var ace = Column(0).TopCard;

            // An ace does not stack on an ace: it goes back.
            Drag(ace.View, Center(Column(2).TopCard.View));
            // A refused drop puts the card back on its column and does not count as a move.
            Assert.Same(ace, Column(0).TopCard);
            Assert.Equal(0, Deal.MoveCount);

            // It stacks on the two of its suit.
            var two = Column(1).TopCard;
            Drag(ace.View, Center(two.View));
            Assert.Same(ace, Column(1).TopCard);
            // After the ace moves onto the two, column 0 is left with one card, and the move count
            // reads 1.
            Assert.Equal(1, Column(0).Count);
            Assert.Equal(1, Deal.MoveCount);

            // The undo button puts it back.
            Undo();
            Assert.Same(ace, Column(0).TopCard);
            Assert.Same(two, Column(1).TopCard);
            Assert.Equal(0, Deal.MoveCount);
        }

        [Fact]
        public void LongPressLocksARunThatTapsMoveCardByCardAndRedoReplays()
        {
            _fixture.StartDeal();

            // Right-click is the instant long-press: column 2 (A on 2 on 3) stays locked while its cards go one per tap.
            _fixture.TapAt(ToViewport(Center(Column(2).TopCard.View)), button: PointerButton.Right);
            var ace = Column(2).TopCard;
            // While column 2 is locked, each tap on another column's top card moves the locked
            // run's current top card onto it: first the ace to column 1, then the two to column 3.
            _fixture.TapCard(Column(1).TopCard);
            var two = Column(2).TopCard;
            _fixture.TapCard(Column(3).TopCard);
            Assert.Same(ace, Column(1).TopCard);
            Assert.Same(two, Column(3).TopCard);

            // Undo twice, then the redo half of the undo button replays both.
            Undo();
            Undo();
            var undoButton = Field<PowerUpButton>(PlayArea, "_powerUp1Button");
            // The tap lands 20 units to the right of the undo button's horizontal middle, on its
            // redo half. Each tap replays one move, so the move count goes from 1 to 2.
            TapInView(undoButton.Position + new Vector2(undoButton.Size.Width / 2f + 20, 0));
            Assert.Same(ace, Column(1).TopCard);
            Assert.Equal(1, Deal.MoveCount);
            TapInView(undoButton.Position + new Vector2(undoButton.Size.Width / 2f + 20, 0));
            Assert.Same(two, Column(3).TopCard);
            Assert.Equal(2, Deal.MoveCount);
        }

        [Fact]
        public void PowerUpsPushWildAndCollectAndUndoGivesBackOnlyWhatTheUseTook()
        {
            _fixture.Invoke(() =>
            {
                // Grants one of each power-up, so every use below has one to take.
                foreach (var powerUp in new[] { PowerUp.Sink, PowerUp.Wild, PowerUp.Collect })
                {
                    Journey.Main.CollectReward(Reward.CreatePowerUpReward(powerUp, 1));
                }
            });
            _fixture.StartDeal();
            var sinks = Journey.Main.GetItemCount(PowerUp.Sink);
            var ace = Column(2).TopCard;
            // A sink sends the tapped top card to the bottom of its column (index 0) and uses up
            // one sink. Undo puts the card back and returns the sink.
            TapInView(Field<PowerUpButton>(PlayArea, "_powerUp2Button").Position);
            _fixture.TapCard(ace);
            Assert.Same(ace, Column(2).GetAt(0));
            Assert.Equal(sinks - 1, Journey.Main.GetItemCount(PowerUp.Sink));
            Undo();
            Assert.Same(ace, Column(2).TopCard);
            Assert.Equal(sinks, Journey.Main.GetItemCount(PowerUp.Sink));

            var card = Column(0).TopCard;
            TapInView(Field<PowerUpButton>(PlayArea, "_powerUp3Button").Position);
            _fixture.TapCard(card);
            // This power-up makes the tapped card wild.
            Assert.True(card.IsWild);

            TapInView(Field<PowerUpButton>(PlayArea, "_powerUp4Button").Position);
            _fixture.TapCard(Column(1).TopCard);
            // Collecting from column 1 leaves two matches remaining.
            Assert.Equal(2, Deal.MatchesRemainingCount);

            // Before journey level 24 the power-ups are free: the use takes nothing, so the undo gives nothing back and the redo takes nothing.
            _fixture.StartJourney(21);
            // Snapshots the power-up count and the remaining matches on the early level, so the
            // check can show that the use, the undo and the redo all leave the count unchanged.
            var collects = Journey.Main.GetItemCount(PowerUp.Collect);
            var matches = Deal.MatchesRemainingCount;
            TapInView(Field<PowerUpButton>(PlayArea, "_powerUp4Button").Position);
            _fixture.TapCard(Column(0).TopCard);
            Assert.Equal(matches - 1, Deal.MatchesRemainingCount);
            Undo();
            Assert.Equal(matches, Deal.MatchesRemainingCount);
            Assert.Equal(collects, Journey.Main.GetItemCount(PowerUp.Collect));
            var undoButton = Field<PowerUpButton>(PlayArea, "_powerUp1Button");
            TapInView(undoButton.Position + new Vector2(undoButton.Size.Width / 2f + 20, 0));
            Assert.Equal(matches - 1, Deal.MatchesRemainingCount);
            Assert.Equal(collects, Journey.Main.GetItemCount(PowerUp.Collect));
        }

        [Fact]
        public void StockDealsAndMenuRestartNewAndSolveWork()
        {
            // The menu offers RESTART once the journey is past its tutorial levels.
            _fixture.GoHome();
            _fixture.Invoke(() => Journey.Main.SetCurrentLevelIndex(Journey.Main.FurthestLevelIndex));
            _fixture.StartDeal(GameType.HalfDeal);
            // Tapping the centre of the stock deals it out, leaving the stock empty.
            TapInView(Field<CardStackView>(PlayArea, "_stockStackView").Bounds.Center.ToVector2());
            Assert.Equal(0, Deal.Board.StockStack.Count);

            // The goal and the seed label answer a tap.
            TapInView(Field<GoalView>(PlayArea, "_goalView").Position + new Vector2(0, 40));
            // Tapping just below the goal view's position turns on the hint.
            Assert.True(Field<bool>(PlayArea, "_isShowingHint"));
            var seedView = Field<TextButton>(PlayArea, "_seedView");
            TapInView(seedView.Position);
            // Tapping the seed view changes its label to the deal's parameters followed by "#" and
            // the seed.
            Assert.StartsWith("3x1x3h #", seedView.Text);

            var menu = Field<GameMenu>(PlayArea, "_gameMenu");
            MenuTap(menu, "_restartButton");
            // Restart puts the dealt card back into the stock and resets the move count to 0.
            Assert.Equal(1, Deal.Board.StockStack.Count);
            Assert.Equal(0, Deal.MoveCount);

            // NEW asks first; YES starts the next game of the track.
            var game = Deal;
            MenuTap(menu, "_skipButton");
            var confirm = _fixture.Invoke(() => SceneManager.PlayScene.ModalControl as InstructionsView);
            // The confirmation is the scene's modal InstructionsView, and its OK button is placed
            // relative to that view.
            TapInView(Field<TextButton>(confirm, "_okButton").Position, confirm);
            // The next game is ready once Deal is a new object, the play area is enabled and it is
            // no longer starting.
            Assert.True(_fixture.StepUntil(() => Deal != game && PlayArea.Enabled && !Field<bool>(PlayArea, "_isStarting")));

            _fixture.Invoke(() => Settings.Instance.IsDeveloperModeEnabled = true);
            MenuTap(menu, "_solveButton");
            var solved = _fixture.StepUntil(() => Deal.IsComplete, 1200);
            // Developer mode is switched off before the assertion, so the shared game is left
            // without it even if solving failed.
            _fixture.Invoke(() => Settings.Instance.IsDeveloperModeEnabled = false);
            Assert.True(solved);
            Assert.True(_fixture.StepUntil(() => Field<GameOverView>(PlayArea, "_gameOverView").Visible, 1200));
        }

        private void MenuTap(GameMenu menu, string button)
        {
            // Opens the game menu, then taps the named button at its position within the menu.
            TapInView(Field<RoundButton>(PlayArea, "_menuButton").Position);
            TapInView(Field<TextButton>(menu, button).Position, menu);
        }

        /// <summary>The undo half of the undo button.</summary>
        private void Undo()
        {
            TapInView(Field<PowerUpButton>(PlayArea, "_powerUp1Button").Position);
        }

        private static Vector2 Center(CardView cardView)
        {
            // Positions are in play-area coordinates, and the result is the card's centre, not its
            // corner.
            return cardView.Position + new Vector2(cardView.Size.Width / 2f, cardView.Size.Height / 2f);
        }

        private Vector2 ToViewport(Vector2 position, Control parent = null)
        {
            // Without a parent, positions are taken to be relative to the play area.
            return _fixture.Invoke(() => (parent ?? PlayArea).ToViewportPosition(position));
        }

        private void TapInView(Vector2 position, Control parent = null)
        {
            _fixture.TapAt(ToViewport(position, parent));
        }

        private void Drag(CardView cardView, Vector2 to)
        {
            // The drag starts from the card's centre and makes four moves at 1/4, 2/4, 3/4 and 4/4
            // of the way to the target. It releases there and steps 30 frames so the move or the
            // return can finish.
            var from = Center(cardView);
            _fixture.Pointer(TouchLocationState.Pressed, ToViewport(from));
            for (var i = 1; i <= 4; i++)
            {
                _fixture.Pointer(TouchLocationState.Moved, ToViewport(Vector2.Lerp(from, to, i / 4f)));
            }

            _fixture.Pointer(TouchLocationState.Released, ToViewport(to));
            _fixture.Step(30);
        }
    }
}
