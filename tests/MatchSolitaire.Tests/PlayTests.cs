using System.Collections.Generic;
using System.Reflection;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Game;
using Xunit;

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

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static PlayView View => Field<PlayView>(SceneManager.PlayScene, "_playView");

        private static CardGame Game => Field<CardGame>(View, "_game");

        private static CardStack Column(int index) => Game.Board.PlayingStacks[index];

        [Fact]
        public void JourneyLevelStartsFromTheMainPage()
        {
            var navigation = _fixture.Game.Navigation;
            _fixture.Invoke(() =>
            {
                while (navigation.CanNavigateBack)
                {
                    navigation.NavigateBack();
                }
            });
            Assert.True(_fixture.StepUntil(() => navigation.CurrentScene == SceneManager.JourneyStartScene || navigation.CurrentScene == SceneManager.PlayScene));

            // The level button of the Main page (a first start goes there by itself).
            _fixture.Invoke(() =>
            {
                if (navigation.CurrentScene == SceneManager.JourneyStartScene)
                {
                    SceneManager.JourneyStartScene.StartJourney();
                }
            });

            // A hint shown the first time at this level waits for the player to dismiss it.
            Assert.True(_fixture.StepUntil(() =>
            {
                (SceneManager.PlayScene.ModalControl as InstructionsView)?.Hide();
                return navigation.CurrentScene == SceneManager.PlayScene && View.Enabled;
            }));
            Assert.NotNull(Field<JourneyLevel>(View, "_journeyLevel"));
            Assert.False(Game.IsComplete);
        }

        [Fact]
        public void TappingMatchingTopCardsCollectsThemUntilTheGameIsOver()
        {
            StartDeal();

            // The aces on top of columns 0, 2 and 3, then the twos, then the threes (column 2 holds one of each).
            for (var match = 0; match < 3; match++)
            {
                var remaining = Game.MatchesRemainingCount;
                var value = Column(2).TopCard.Value;
                foreach (var stack in Game.Board.PlayingStacks)
                {
                    if (stack.TopCard != null && stack.TopCard.Value == value)
                    {
                        Tap(Center(stack.TopCard.View));
                    }
                }

                Assert.Equal(remaining - 1, Game.MatchesRemainingCount);
                Assert.Equal(3 * (match + 1), Game.Board.CompletedStack.Count);
            }

            Assert.True(Game.IsComplete);
            var gameOverView = Field<GameOverView>(View, "_gameOverView");
            Assert.True(_fixture.StepUntil(() => gameOverView.Visible, 1200));
        }

        [Fact]
        public void DraggingACardMovesItOnlyWhereTheRulesAllowAndUndoBringsItBack()
        {
            StartDeal();
            var ace = Column(0).TopCard;

            // An ace does not stack on an ace: it goes back.
            Drag(ace.View, Center(Column(2).TopCard.View));
            Assert.Same(ace, Column(0).TopCard);
            Assert.Equal(0, Game.MoveCount);

            // It stacks on the two of its suit.
            var two = Column(1).TopCard;
            Drag(ace.View, Center(two.View));
            Assert.Same(ace, Column(1).TopCard);
            Assert.Equal(1, Column(0).Count);
            Assert.Equal(1, Game.MoveCount);

            // The undo button puts it back.
            var undoButton = Field<PowerUpButton>(View, "_powerUp1Button");
            Tap(undoButton.Position);
            Assert.Same(ace, Column(0).TopCard);
            Assert.Same(two, Column(1).TopCard);
            Assert.Equal(0, Game.MoveCount);
        }

        [Fact]
        public void LongPressLocksARunThatTapsMoveCardByCardAndRedoReplays()
        {
            StartDeal();

            // Right-click is the instant long-press: column 2 (A on 2 on 3) stays locked while its cards go one per tap.
            Pointer(TouchLocationState.Pressed, Center(Column(2).TopCard.View), PointerButton.Right);
            Pointer(TouchLocationState.Released, Center(Column(2).TopCard.View), PointerButton.Right);
            var ace = Column(2).TopCard;
            Tap(Center(Column(1).TopCard.View));
            var two = Column(2).TopCard;
            Tap(Center(Column(3).TopCard.View));
            Assert.Same(ace, Column(1).TopCard);
            Assert.Same(two, Column(3).TopCard);

            // Undo twice, then the redo half of the undo button.
            var undoButton = Field<PowerUpButton>(View, "_powerUp1Button");
            Tap(undoButton.Position);
            Tap(undoButton.Position);
            Tap(undoButton.Position + new Vector2(undoButton.Size.Width / 2f + 20, 0));
            Assert.Same(ace, Column(1).TopCard);
            Assert.Equal(1, Game.MoveCount);
        }

        [Fact]
        public void PowerUpsPushWildAndCollect()
        {
            _fixture.Invoke(() =>
            {
                foreach (var powerUp in new[] { PowerUp.Sink, PowerUp.Wild, PowerUp.Collect })
                {
                    Journey.Main.CollectReward(Reward.CreatePowerUpReward(powerUp, 1));
                }
            });
            StartDeal();
            var ace = Column(2).TopCard;
            Tap(Field<PowerUpButton>(View, "_powerUp2Button").Position);
            Tap(Center(ace.View));
            Assert.Same(ace, Column(2).GetAt(0));

            var card = Column(0).TopCard;
            Tap(Field<PowerUpButton>(View, "_powerUp3Button").Position);
            Tap(Center(card.View));
            Assert.True(card.IsWild);

            Tap(Field<PowerUpButton>(View, "_powerUp4Button").Position);
            Tap(Center(Column(1).TopCard.View));
            Assert.Equal(2, Game.MatchesRemainingCount);
        }

        [Fact]
        public void StockDealsAndMenuRestartNewAndSolveWork()
        {
            // The menu offers RESTART once the journey is past its tutorial levels.
            _fixture.Invoke(() =>
            {
                Settings.Instance.SyncedLevelIndex = System.Math.Max(12, Settings.Instance.SyncedLevelIndex);
                Journey.Main.SyncLevelIndex();
                Journey.Main.SetCurrentLevelIndex(Journey.Main.FurthestLevelIndex);
            });
            StartDeal(GameType.HalfDeal);
            Tap(Field<CardStackView>(View, "_stockStackView").Bounds.Center.ToVector2());
            Assert.Equal(0, Game.Board.StockStack.Count);

            // The goal and the seed label answer a tap.
            Tap(Field<GoalView>(View, "_goalView").Position + new Vector2(0, 40));
            Assert.True(Field<bool>(View, "_isShowingHint"));
            var seedView = Field<TextButton>(View, "_seedView");
            Tap(seedView.Position);
            Assert.StartsWith("3x1x3h #", seedView.Text);

            var menu = Field<GameMenu>(View, "_gameMenu");
            MenuTap(menu, "_restartButton");
            Assert.Equal(1, Game.Board.StockStack.Count);
            Assert.Equal(0, Game.MoveCount);

            // NEW asks first; YES starts the next game of the track.
            var game = Game;
            MenuTap(menu, "_skipButton");
            var confirm = _fixture.Invoke(() => SceneManager.PlayScene.ModalControl as InstructionsView);
            TapIn(confirm, Field<TextButton>(confirm, "_okButton").Position);
            Assert.True(_fixture.StepUntil(() => Game != game && View.Enabled && !Field<bool>(View, "_isStarting")));

            _fixture.Invoke(() => Settings.Instance.IsDeveloperModeEnabled = true);
            MenuTap(menu, "_solveButton");
            var solved = _fixture.StepUntil(() => Game.IsComplete, 1200);
            _fixture.Invoke(() => Settings.Instance.IsDeveloperModeEnabled = false);
            Assert.True(solved);
            Assert.True(_fixture.StepUntil(() => Field<GameOverView>(View, "_gameOverView").Visible, 1200));
        }

        /// <summary>
        /// Starts a one-suit Match 3 deal on the Levels track: columns [3 A] [3 2] [3 2 A] [2 A], top cards last.
        /// </summary>
        private void StartDeal(GameType gameType = GameType.Open)
        {
            var game = CardGame.Create(CardGameParameters.Create(3, 1, 3, gameType));
            var columns = new[]
            {
                new[] { CardValue.Three, CardValue.Ace },
                new[] { CardValue.Three, CardValue.Two },
                new[] { CardValue.Three, CardValue.Two, CardValue.Ace },
                new[] { CardValue.Two, CardValue.Ace },
            };
            var deck = new List<Card>();
            for (var row = 0; row < 3; row++)
            {
                for (var column = 0; column < game.ColumnCount; column++)
                {
                    var values = column < columns.Length ? columns[column] : new CardValue[0];
                    deck.Add(row < values.Length ? new Card(CardSuit.Hearts, values[row]) : null);
                }
            }

            game.Deal(deck, null);
            Show(() => View.StartLevel(LevelGenerator.Level1, game));
        }

        private void Show(System.Action start)
        {
            // The play scene is shown first: its arrival disables the view until a game has started. A won game's
            // results are closed as CONTINUE does.
            _fixture.Invoke(() =>
            {
                Field<GameOverView>(View, "_gameOverView").Visible = false;
                var navigation = _fixture.Game.Navigation;
                if (navigation.CurrentScene != SceneManager.PlayScene)
                {
                    navigation.NavigateTo(SceneManager.PlayScene);
                }
            });
            _fixture.Step(60);
            _fixture.Invoke(start);
            Assert.True(_fixture.StepUntil(() =>
            {
                (SceneManager.PlayScene.ModalControl as InstructionsView)?.Hide();
                return View.Enabled && !Field<bool>(View, "_isStarting");
            }));
            _fixture.Step(30);
            _fixture.Invoke(() =>
            {
                // The start's tips are dismissed, as the player's first tap would.
                (SceneManager.PlayScene.ModalControl as InstructionsView)?.Hide();
                typeof(PlayView).GetMethod("ClearHints", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(View, new[] { System.Type.Missing });
            });
            _fixture.Step(10);
        }

        private void MenuTap(GameMenu menu, string button)
        {
            Tap(Field<RoundButton>(View, "_menuButton").Position);
            TapIn(menu, Field<TextButton>(menu, button).Position);
        }

        private static Vector2 Center(CardView cardView)
        {
            return cardView.Position + new Vector2(cardView.Size.Width / 2f, cardView.Size.Height / 2f);
        }

        private void Pointer(TouchLocationState state, Vector2 position, PointerButton button = PointerButton.Left, Control parent = null)
        {
            _fixture.Invoke(() =>
            {
                var touchCount = state == TouchLocationState.Released ? 0 : 1;
                var screenPosition = (parent ?? View).ToViewportPosition(position);
                SceneManager.PlayScene.DispatchPointerEvent(new PointerEventArgs(state, 1, screenPosition, true, 0, touchCount, 0, 0, button));
            });
            _fixture.Step();
        }

        private void Tap(Vector2 position)
        {
            TapIn(View, position);
        }

        private void TapIn(Control parent, Vector2 position)
        {
            Pointer(TouchLocationState.Pressed, position, PointerButton.Left, parent);
            Pointer(TouchLocationState.Released, position, PointerButton.Left, parent);
            _fixture.Step(20);
        }

        private void Drag(CardView cardView, Vector2 to)
        {
            var from = Center(cardView);
            Pointer(TouchLocationState.Pressed, from);
            for (var i = 1; i <= 4; i++)
            {
                Pointer(TouchLocationState.Moved, Vector2.Lerp(from, to, i / 4f));
            }

            Pointer(TouchLocationState.Released, to);
            _fixture.Step(30);
        }
    }
}
