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

        /// <summary>
        /// Starts a one-suit Match 3 deal on the Levels track: columns [3 A] [3 2] [3 2 A] [2 A], top cards last.
        /// </summary>
        private void StartDeal()
        {
            var game = CardGame.Create(CardGameParameters.Create(3, 1, 3, GameType.Open));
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

            _fixture.Invoke(() =>
            {
                var navigation = _fixture.Game.Navigation;
                if (navigation.CurrentScene != SceneManager.PlayScene)
                {
                    navigation.NavigateTo(SceneManager.PlayScene);
                }

                View.StartLevel(LevelGenerator.Level1, game);
            });
            Assert.True(_fixture.StepUntil(() => View.Enabled && !Field<bool>(View, "_isStarting")));
            _fixture.Step(30);
        }

        private static Vector2 Center(CardView cardView)
        {
            return cardView.Position + new Vector2(cardView.Size.Width / 2f, cardView.Size.Height / 2f);
        }

        private void Pointer(TouchLocationState state, Vector2 position)
        {
            _fixture.Invoke(() =>
            {
                var touchCount = state == TouchLocationState.Released ? 0 : 1;
                var screenPosition = View.ToViewportPosition(position);
                SceneManager.PlayScene.DispatchPointerEvent(new PointerEventArgs(state, 1, screenPosition, true, 0, touchCount, 0, 0, PointerButton.Left));
            });
            _fixture.Step();
        }

        private void Tap(Vector2 position)
        {
            Pointer(TouchLocationState.Pressed, position);
            Pointer(TouchLocationState.Released, position);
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
