/*
 * Drives the home screen's pages through the shared GameFixture. Each test first opens a page with
 * GoHome, then taps controls that it looks up by private field name with Field, and reads game
 * state back through Invoke. The pages are the main page, free play and the title page. The tests
 * share one game through the "Game" collection, so global state they change carries into later
 * tests. For that reason, the tests that switch on an event or developer mode restore it in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Xunit;
using static MatchSolitaire.Tests.GameFixture;

namespace MatchSolitaire.Tests
{
    /// <summary>The home screen's pages and buttons, driven by mouse input the way GameBase dispatches it.</summary>
    [Collection("Game")]
    public class HomeTests
    {
        private readonly GameFixture _game;

        public HomeTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// Both properties are expression-bodied, so each access reads the scene's current field
        /// again instead of keeping an earlier instance.
        /// </summary>
        private static JourneyStartScene Home => SceneManager.JourneyStartScene;

        private static MainFlipViewItem Main => Field<MainFlipViewItem>(Home, "_mainFlipViewItem");

        [Fact]
        public void LevelKeypadPicksAnEarlierLevelAndTheProgressRingReturnsToTheFurthest()
        {
            // Index 1 is the page whose private fields hold the level button, the progress button
            // and the keypad used below.
            _game.GoHome(1);
            var keypad = Field<NumberKeypad>(Main, "_numberKeypad");
            _game.Tap(Field<Control>(Main, "_levelButton"), 40);
            Assert.True(_game.Invoke(() => keypad.Visible));
            // Keypad buttons 1 and then 2 type the digits that make the label read "LEVEL 12", as
            // the next assertion expects.
            _game.Tap(Field<TextButton[]>(keypad, "_keypadButtons")[1]);
            _game.Tap(Field<TextButton[]>(keypad, "_keypadButtons")[2]);
            Assert.Equal("LEVEL 12", _game.Invoke(() => Field<TextButton>(Main, "_levelButton").Text.ToString()));
            _game.TapAt(new Vector2(2, 2)); // outside the keypad closes it
            // The typed value reaches the journey's current level only once the keypad has been
            // closed by the tap outside it.
            Assert.Equal(12, _game.Invoke(() => Journey.Main.CurrentLevelIndex));

            // The progress ring moves the current level back to the furthest one reached, whatever
            // level was picked before.
            _game.Tap(Field<Control>(Main, "_progressButton"));
            Assert.Equal(_game.Invoke(() => Journey.Main.FurthestLevelIndex), _game.Invoke(() => Journey.Main.CurrentLevelIndex));
        }

        [Fact]
        public void DailyChallengeStartsFromTheHomeScreenAndItsRewardIsCollected()
        {
            _game.GoHome(1);
            // With the hint flag already set, the tap on the daily button is expected to lead
            // straight to play, which AwaitPlay then waits for.
            HintFlags.HasShownDailyChallengeHint.Value = true;
            // The series object is captured so the test can later check that the play view holds
            // this same instance.
            var series = _game.Invoke(() => Field<ChallengeButton>(Main, "_dailyButton").Series);
            _game.Invoke(() => { if (series.IsComplete) series.Reset(); }); // a new day
            _game.Tap(Field<Control>(Main, "_dailyButton"));
            _game.AwaitPlay();
            var view = PlayArea;
            Assert.Same(series, Field<object>(view, "_gameSeries"));

            // A snapshot of the coin count, so the collect step can be judged only by an increase.
            int coins = _game.Invoke(() => Journey.Main.CoinCount);
            // The cut-scene method is private, so it is called by name through Call.
            _game.Invoke(() => Call(view, "ShowSeriesCompleteCutScene")); // after the day's last win
            var rewardView = Field<RewardView>(view, "_rewardView");
            // The collect button must be both visible and enabled before the tap can register.
            Assert.True(_game.StepUntil(() => rewardView.Visible && Field<Control>(rewardView, "_collectButton").Enabled));
            _game.Step(60);
            _game.Tap(Field<Control>(rewardView, "_collectButton"));
            // The test passes as soon as the coin count rises above the snapshot, however many
            // coins the reward adds.
            Assert.True(_game.StepUntil(() => _game.Invoke(() => Journey.Main.CoinCount) > coins));
        }

        [Fact]
        public void SwipingTheCharacterListSelectsTheNextAndTappingItAnimates()
        {
            _game.GoHome(1);
            var scrollView = Field<ScrollView>(Main, "_scrollView");
            // TimeSpan.Zero snaps to section 0 with no animation, so the swipe always starts from
            // the first section.
            _game.Invoke(() => scrollView.ScrollToSnapPoint(0, TimeSpan.Zero));
            _game.Step(30);
            // The press point is the scroll view's centre, converted from its own coordinates into
            // viewport coordinates.
            var from = _game.Invoke(() => scrollView.ToViewportPosition(new Vector2(scrollView.Size.Width / 2f, scrollView.Size.Height / 2f)));
            _game.Pointer(TouchLocationState.Pressed, from);
            // Five moves step the pointer 60 units further up each time (60, 120, … 300), which
            // reads as a continuous upward drag.
            for (var i = 1; i <= 5; i++)
            {
                _game.Pointer(TouchLocationState.Moved, from - new Vector2(0, 60 * i));
            }

            _game.Pointer(TouchLocationState.Released, from - new Vector2(0, 300));
            // An upward swipe of 300 units is expected to settle on section 1, the next character
            // after section 0.
            Assert.True(_game.StepUntil(() => Main.GetSelectedSectionIndex() == 1));
            // The view for section 1 is read inside Invoke so the list is accessed on the game's
            // side.
            var character = _game.Invoke(() => Field<List<CollectibleView>>(Main, "_collectibleViews")[1]);
            _game.Step(60);
            _game.Tap(character);
            Assert.True(_game.Invoke(() => character.IsAnimating));
        }

        [Fact]
        public void TeamEventJoinFailsGracefullyWithoutTheServer()
        {
            _game.GoHome(1);
            // A team id of 0 stands for no team chosen, which the final assertion expects to be
            // unchanged.
            Settings.Instance.EventTeamId = 0;
            HintFlags.HasShownTeamEventChooseHint.Value = true;
            // Puts the event manager into an active, open event that ends a week from now, so the
            // main page offers the event button.
            _game.Invoke(() => EventManager.Instance.UpdateStatistics(1, Protocol.EventStatus.ActiveOpen, DateTime.UtcNow.AddDays(1), DateTime.UtcNow.AddDays(7), 500, 1, 2, 3, 4, 0, 0));
            try
            {
                _game.GoHome(1);
                _game.Tap(Field<Control>(Main, "_eventButton"));
                var eventView = Field<EventView>(Home, "_eventView");
                // The event view must be both visible and the scene's modal control before its
                // team button is tapped.
                Assert.True(_game.StepUntil(() => eventView.Visible && Home.ModalControl == eventView));
                _game.Tap(Field<Control>(eventView, "_team1Button"));
                // Joining a team cannot reach a server here, so the view is expected to close
                // within 1200 steps and clear the modal, leaving no team saved.
                Assert.True(_game.StepUntil(() => !eventView.Visible && Home.ModalControl == null, 1200));
                Assert.Equal(0, Settings.Instance.EventTeamId);
            }
            finally
            {
                // Resets the event to inactive with zeroed figures even if an assertion failed, so
                // later tests in the shared game see no event.
                _game.Invoke(() => EventManager.Instance.UpdateStatistics(0, Protocol.EventStatus.Inactive, default, default, 0, 0, 0, 0, 0, 0, 0));
            }
        }

        [Fact]
        public void FreePlayStartsTheChosenGameWithTheTypedDealNumber()
        {
            // Index 3 is the free-play page.
            _game.GoHome(3);
            var freePlay = _game.Page<FreePlayFlipViewItem>();
            // The three option buttons chosen here are the ones the final assertion expects to
            // reach CardGameParameters.Create(2, 2, 13, GameType.Open).
            _game.Tap(Field<Control>(freePlay, "_match2Button"));
            _game.Tap(Field<Control>(freePlay, "_suits2Button"));
            _game.Tap(Field<Control>(freePlay, "_sets2Button"));
            var start = Field<TextButton>(freePlay, "_startButton");
            _game.Tap(start, 40);
            var keys = Field<TextButton[]>(Field<NumberKeypad>(freePlay, "_numberKeypad"), "_keypadButtons");
            // Keys 4 and then 2 type 42. The tap at (2, 2) outside the keypad then closes it, and
            // the start button label shows "PLAY 42".
            _game.Tap(keys[4]);
            _game.Tap(keys[2]);
            _game.TapAt(new Vector2(2, 2));
            Assert.Equal("PLAY 42", _game.Invoke(() => start.Text.ToString()));
            _game.Tap(start);
            _game.AwaitPlay();
            // The typed number becomes the seed of the started deal.
            Assert.Equal(42, Deal.Seed);
            Assert.Equal(CardGameParameters.Create(2, 2, 13, GameType.Open), Deal.Parameters);
        }

        [Fact]
        public void PendingGiftRewardIsShownOnReturnAndCollected()
        {
            // Index 0 is the title page, which holds the settings button.
            _game.GoHome(0);
            // Queues a 5-coin gift reward without showing it. The round trip through the settings
            // scene below is what brings it on screen.
            _game.Invoke(() => Journey.Main.QueueRewardForDisplay(Reward.CreateCoinReward(5, source: RewardSource.Gift)));
            _game.Tap(Field<Control>(_game.Page<TitleFlipViewItem>(), "_settingsButton"));
            Assert.True(_game.StepUntil(() => _game.Game.Navigation.CurrentScene is SettingsScene));
            // Returning from settings to the home scene is what shows the queued reward.
            _game.Invoke(() => _game.Game.Navigation.NavigateBack());
            var instructions = Field<InstructionsView>(Home, "_instructionsView");
            Assert.True(_game.StepUntil(() => instructions.Visible));
            Assert.Contains("5 COINS FROM YOUR FRIEND", _game.Invoke(() => Field<TextBlock>(instructions, "_textBlock").Text.ToString()));
            // Once the reward message is shown, the journey's queue is expected to be empty.
            Assert.False(Journey.Main.HasQueuedRewards);
            _game.Step(30);
            _game.Tap(Field<Control>(instructions, "_okButton"));
            // After OK, the instructions close and the reward is expected to appear as at least
            // one sprite in the reward sprite batch.
            Assert.True(_game.StepUntil(() => !instructions.Visible && Field<IEnumerable<RewardSprite>>(Home, "_rewardSpriteBatch").Any()));
        }

        [Fact]
        public void PageArrowLeadsToTheTitlePageWhoseLogoTapSequenceTurnsOnDeveloperMode()
        {
            _game.GoHome(1);
            var indicator = Field<Control>(Field<FlipView>(Home, "_flipView"), "_indicator");
            // The tap lands two units in from the indicator's left edge, at half its height, which
            // is where the arrow to the previous page is.
            _game.TapAt(_game.Invoke(() => indicator.ToViewportPosition(new Vector2(2, indicator.Size.Height / 2f))));
            Assert.True(_game.StepUntil(() => Home.PageIndex == 0));
            var title = _game.Page<TitleFlipViewItem>();
            // The gesture target is the centre of the title's developer-mode bounds, converted to
            // viewport coordinates.
            var center = _game.Invoke(() => title.ToViewportPosition(Field<Rectangle>(title, "_developerModeGestureBounds").Center.ToVector2()));
            try
            {
                // Six taps on the same point, with the pointer buttons in this fixed order, make
                // up the sequence that switches developer mode on.
                foreach (var button in new[] { 2, 2, 1, 1, 2, 2 })
                {
                    _game.TapAt(center, button: (PointerButton)button);
                }

                Assert.True(Settings.Instance.IsDeveloperModeEnabled);
                Assert.True(_game.Invoke(() => Field<Control>(Home, "_developerView").Visible));
            }
            finally
            {
                _game.Invoke(() =>
                {
                    // Clears both debug flags, hides the developer view and releases the modal, so
                    // later tests start without developer mode.
                    Settings.Instance.IsDeveloperModeEnabled = Collectible.IsDebugModeEnabled = false;
                    Field<Control>(Home, "_developerView").Visible = false;
                    Home.ModalControl = null;
                });
            }
        }
    }
}
