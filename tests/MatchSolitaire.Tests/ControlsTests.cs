/*
 * Button controls are driven here with pointer events built in the test and no game fixture,
 * checking taps, long presses, a press dragged outside and repeated taps. A second class uses the
 * shared fixture to open the about scene and go back, checking visibility, focus, the
 * back-navigation flag and the scene list.
 */
using System;
using MatchSolitaire.View;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Game;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each fact, so the counters and the button start fresh every
    /// time.
    /// </summary>
    public class ControlsTests
    {
        private int _taps;
        private int _longPresses;
        private readonly ImageButton _button;

        public ControlsTests()
        {
            _button = new ImageButton
            {
                Size = new Size(100, 100),
                TappedAction = () => _taps++,
                LongPressedAction = () => _longPresses++,
            };
        }

        /// <summary>
        /// Sends one event for pointer 7 at (x, y), with a touch count of 0 on Released and 1
        /// otherwise. This mimics a single finger lifting, and the method returns whether the
        /// button handled the event.
        /// </summary>
        private bool Touch(TouchLocationState state, float x, float y)
        {
            var touchCount = state == TouchLocationState.Released ? 0 : 1;
            return _button.HandlePointerEvent(new PointerEventArgs(state, 7, new Vector2(x, y), false, 0, touchCount, 0));
        }

        [Fact]
        public void TapReleasedInsideRunsTheTappedAction()
        {
            // A press at the centre of the 100 by 100 button must be handled.
            Assert.True(Touch(TouchLocationState.Pressed, 50, 50));
            // A move of (5, 2) stays inside the bounds, so the release still counts as a tap.
            Touch(TouchLocationState.Moved, 55, 52);
            Touch(TouchLocationState.Released, 55, 52);

            Assert.Equal(1, _taps);
            Assert.Equal(0, _longPresses);
        }

        [Fact]
        public void LongPressRunsTheLongPressActionInsteadOfTheTap()
        {
            Touch(TouchLocationState.Pressed, 50, 50);
            // One second of game time passes while the press is held, so the release gives a long
            // press and no tap.
            _button.Update(new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1)));
            Touch(TouchLocationState.Released, 50, 50);

            Assert.Equal(1, _longPresses);
            Assert.Equal(0, _taps);
        }

        [Fact]
        public void PressDraggedOutOfTheButtonIsNoTap()
        {
            Touch(TouchLocationState.Pressed, 50, 50);
            // At x = 150 the pointer is past the button's width of 100.
            Touch(TouchLocationState.Moved, 150, 50);
            Touch(TouchLocationState.Released, 150, 50);

            Assert.Equal(0, _taps);
        }

        [Fact]
        public void TapSoonerThanMinimumTapTimeIsIgnored()
        {
            var button = new MenuButton { Size = new Size(100, 100) };
            var taps = 0;
            button.TappedAction = () => taps++;
            // Two press-release pairs come back to back with no Update between them, so the second
            // falls inside the minimum tap time and is dropped.
            for (int i = 0; i < 2; i++)
            {
                button.HandlePointerEvent(new PointerEventArgs(TouchLocationState.Pressed, 1, new Vector2(50, 50), false, 0, 1, 0));
                button.HandlePointerEvent(new PointerEventArgs(TouchLocationState.Released, 1, new Vector2(50, 50), false, 0, 0, 0));
            }

            Assert.Equal(1, taps);
        }
    }

    [Collection("Game")]
    public class ControlsNavigationTests
    {
        private readonly GameFixture _fixture;

        public ControlsNavigationTests(GameFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void AboutSceneIsNavigatedToAndBack()
        {
            _fixture.Invoke(() =>
            {
                var navigation = _fixture.Game.Navigation;
                var start = navigation.CurrentScene;

                SceneManager.JourneyStartScene.ShowAboutView();

                var about = Assert.IsType<AboutScene>(navigation.CurrentScene);
                Assert.True(about.Visible && about.Enabled && about.HasFocus);
                // The start scene stays drawn under the about scene but loses focus.
                Assert.True(start.Visible);
                Assert.False(start.HasFocus);
                Assert.True(navigation.CanNavigateBack);

                Assert.True(navigation.NavigateBack());

                Assert.Same(start, navigation.CurrentScene);
                // Going back also removes the about scene from the game's scene list.
                Assert.DoesNotContain(about, _fixture.Game.Scenes);
                Assert.True(start.Enabled && start.HasFocus);
            });
        }
    }
}
