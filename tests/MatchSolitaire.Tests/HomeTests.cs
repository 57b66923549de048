using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Xunit;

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

        private static JourneyStartScene Home => SceneManager.JourneyStartScene;

        private static MainFlipViewItem Main => Field<MainFlipViewItem>(Home, "_mainFlipViewItem");

        [Fact]
        public void LevelKeypadPicksAnEarlierLevelAndTheProgressRingReturnsToTheFurthest()
        {
            GoHome(1);
            var keypad = Field<NumberKeypad>(Main, "_numberKeypad");
            Press(Field<Control>(Main, "_levelButton"), 40);
            Assert.True(_game.Invoke(() => keypad.Visible));
            Tap(Field<TextButton[]>(keypad, "_keypadButtons")[1]);
            Tap(Field<TextButton[]>(keypad, "_keypadButtons")[2]);
            Assert.Equal("LEVEL 12", _game.Invoke(() => Field<TextButton>(Main, "_levelButton").Text.ToString()));
            TapAt(new Vector2(2, 2)); // outside the keypad closes it
            Assert.Equal(12, _game.Invoke(() => Journey.Main.CurrentLevelIndex));

            Tap(Field<Control>(Main, "_progressButton"));
            Assert.Equal(_game.Invoke(() => Journey.Main.FurthestLevelIndex), _game.Invoke(() => Journey.Main.CurrentLevelIndex));
        }

        [Fact]
        public void DailyChallengeStartsFromTheHomeScreenAndItsRewardIsCollected()
        {
            GoHome(1);
            HintFlags.HasShownDailyChallengeHint.Value = true;
            var series = _game.Invoke(() => Field<ChallengeButton>(Main, "_dailyButton").Series);
            _game.Invoke(() => { if (series.IsComplete) series.Reset(); }); // a new day
            Tap(Field<Control>(Main, "_dailyButton"));
            Assert.True(_game.StepUntil(() => _game.Game.Navigation.CurrentScene == SceneManager.PlayScene));
            var view = Field<PlayView>(SceneManager.PlayScene, "_playView");
            Assert.True(_game.StepUntil(() =>
            {
                (SceneManager.PlayScene.ModalControl as InstructionsView)?.Hide();
                return view.Enabled && !Field<bool>(view, "_isStarting");
            }));
            Assert.Same(series, Field<object>(view, "_gameSeries"));

            int coins = _game.Invoke(() => Journey.Main.CoinCount);
            _game.Invoke(() => Call(view, "ShowSeriesCompleteCutScene")); // after the day's last win
            var rewardView = Field<RewardView>(view, "_rewardView");
            Assert.True(_game.StepUntil(() => rewardView.Visible && Field<Control>(rewardView, "_collectButton").Enabled));
            _game.Step(60);
            Tap(Field<Control>(rewardView, "_collectButton"));
            Assert.True(_game.StepUntil(() => _game.Invoke(() => Journey.Main.CoinCount) > coins));
        }

        [Fact]
        public void SwipingTheCharacterListSelectsTheNextAndTappingItAnimates()
        {
            GoHome(1);
            var scrollView = Field<ScrollView>(Main, "_scrollView");
            _game.Invoke(() => scrollView.ScrollToSnapPoint(0, TimeSpan.Zero));
            _game.Step(30);
            var from = _game.Invoke(() => scrollView.ToViewportPosition(new Vector2(scrollView.Size.Width / 2f, scrollView.Size.Height / 2f)));
            Pointer(TouchLocationState.Pressed, from);
            for (var i = 1; i <= 5; i++)
            {
                Pointer(TouchLocationState.Moved, from - new Vector2(0, 60 * i));
            }

            Pointer(TouchLocationState.Released, from - new Vector2(0, 300));
            Assert.True(_game.StepUntil(() => Main.GetSelectedSectionIndex() == 1));
            var character = _game.Invoke(() => Field<List<CollectibleView>>(Main, "_collectibleViews")[1]);
            _game.Step(60);
            Tap(character);
            Assert.True(_game.Invoke(() => character.IsAnimating));
        }

        [Fact]
        public void TeamEventJoinFailsGracefullyWithoutTheServer()
        {
            GoHome(1);
            Settings.Instance.EventTeamId = 0;
            HintFlags.HasShownTeamEventChooseHint.Value = true;
            _game.Invoke(() => EventManager.Instance.UpdateStatistics(1, Protocol.EventStatus.ActiveOpen, DateTime.UtcNow.AddDays(1), DateTime.UtcNow.AddDays(7), 500, 1, 2, 3, 4, 0, 0));
            try
            {
                GoHome(1);
                Tap(Field<Control>(Main, "_eventButton"));
                var eventView = Field<EventView>(Home, "_eventView");
                Assert.True(_game.StepUntil(() => eventView.Visible && Home.ModalControl == eventView));
                Tap(Field<Control>(eventView, "_team1Button"));
                Assert.True(_game.StepUntil(() => !eventView.Visible && Home.ModalControl == null, 1200));
                Assert.Equal(0, Settings.Instance.EventTeamId);
            }
            finally
            {
                _game.Invoke(() => EventManager.Instance.UpdateStatistics(0, Protocol.EventStatus.Inactive, default, default, 0, 0, 0, 0, 0, 0, 0));
            }
        }

        [Fact]
        public void FreePlayStartsTheChosenGameWithTheTypedDealNumber()
        {
            GoHome(3);
            var freePlay = Page<FreePlayFlipViewItem>();
            Tap(Field<Control>(freePlay, "_match2Button"));
            Tap(Field<Control>(freePlay, "_suits2Button"));
            Tap(Field<Control>(freePlay, "_sets2Button"));
            var start = Field<TextButton>(freePlay, "_startButton");
            Press(start, 40);
            var keys = Field<TextButton[]>(Field<NumberKeypad>(freePlay, "_numberKeypad"), "_keypadButtons");
            Tap(keys[4]);
            Tap(keys[2]);
            TapAt(new Vector2(2, 2));
            Assert.Equal("PLAY 42", _game.Invoke(() => start.Text.ToString()));
            Tap(start);
            Assert.True(_game.StepUntil(() => _game.Game.Navigation.CurrentScene == SceneManager.PlayScene));
            var view = Field<PlayView>(SceneManager.PlayScene, "_playView");
            Assert.True(_game.StepUntil(() => Field<CardGame>(view, "_game") != null));
            var game = _game.Invoke(() => Field<CardGame>(view, "_game"));
            Assert.Equal(42, game.Seed);
            Assert.Equal(CardGameParameters.Create(2, 2, 13, GameType.Open), game.Parameters);
        }

        [Fact]
        public void PendingGiftRewardIsShownOnReturnAndCollected()
        {
            GoHome(1);
            _game.Invoke(() =>
            {
                Journey.Main.QueueRewardForDisplay(Reward.CreateCoinReward(5, source: RewardSource.Gift));
                Home.ShowSettingsView();
            });
            _game.Step(30);
            _game.Invoke(() => _game.Game.Navigation.NavigateBack());
            var instructions = Field<InstructionsView>(Home, "_instructionsView");
            Assert.True(_game.StepUntil(() => instructions.Visible));
            Assert.Contains("5 COINS FROM YOUR FRIEND", _game.Invoke(() => Field<TextBlock>(instructions, "_textBlock").Text.ToString()));
            Assert.False(Journey.Main.HasQueuedRewards);
            _game.Step(30);
            Tap(Field<Control>(instructions, "_okButton"));
            Assert.True(_game.StepUntil(() => !instructions.Visible && Field<IEnumerable<RewardSprite>>(Home, "_rewardSpriteBatch").Any()));
        }

        [Fact]
        public void PageArrowLeadsToTheTitlePageWhoseLogoTapSequenceTurnsOnDeveloperMode()
        {
            GoHome(1);
            var indicator = Field<Control>(Field<FlipView>(Home, "_flipView"), "_indicator");
            TapAt(_game.Invoke(() => indicator.ToViewportPosition(new Vector2(2, indicator.Size.Height / 2f))));
            Assert.True(_game.StepUntil(() => Home.PageIndex == 0));
            var title = Page<TitleFlipViewItem>();
            var center = _game.Invoke(() => title.ToViewportPosition(Field<Rectangle>(title, "_developerModeGestureBounds").Center.ToVector2()));
            try
            {
                foreach (var button in new[] { 2, 2, 1, 1, 2, 2 })
                {
                    TapAt(center, (PointerButton)button);
                }

                Assert.True(Settings.Instance.IsDeveloperModeEnabled);
                Assert.True(_game.Invoke(() => Field<Control>(Home, "_developerView").Visible));
            }
            finally
            {
                _game.Invoke(() =>
                {
                    Settings.Instance.IsDeveloperModeEnabled = Collectible.IsDebugModeEnabled = false;
                    Field<Control>(Home, "_developerView").Visible = false;
                    Home.ModalControl = null;
                });
            }
        }

        private void GoHome(int page)
        {
            _game.Invoke(() =>
            {
                var navigation = _game.Game.Navigation;
                while (navigation.CanNavigateBack)
                {
                    navigation.NavigateBack();
                }

                Settings.Instance.SyncedLevelIndex = Math.Max(60, Settings.Instance.SyncedLevelIndex);
                Journey.Main.SyncLevelIndex(); // progress restored from the server unlocks the characters
            });
            for (var i = 0; i < 2; i++)
            {
                Assert.True(_game.StepUntil(() =>
                {
                    (Home.ModalControl as InstructionsView)?.Hide(); // first-visit tips
                    return _game.Game.Navigation.CurrentScene == Home && Home.ModalControl == null;
                }));
                _game.Invoke(() =>
                {
                    Field<FlipView>(Home, "_flipView").ScrollToPage(page, TimeSpan.Zero);
                    Call(Main, "UpdateState");
                    Main.UpdateChallengeButtons();
                });
                _game.Step(30);
            }
        }

        private void Pointer(TouchLocationState state, Vector2 position, PointerButton button = PointerButton.Left)
        {
            _game.Invoke(() => _game.Game.Navigation.CurrentScene.DispatchPointerEvent(
                new PointerEventArgs(state, 1, position, true, 0, state == TouchLocationState.Released ? 0 : 1, 0, 0, button)));
            _game.Step();
        }

        private void TapAt(Vector2 position, PointerButton button = PointerButton.Left)
        {
            Pointer(TouchLocationState.Pressed, position, button);
            Pointer(TouchLocationState.Released, position, button);
            _game.Step(10);
        }

        private void Press(Control control, int frames = 0)
        {
            var position = _game.Invoke(() => control.ToViewportPosition(new Vector2(control.Size.Width / 2f, control.Size.Height / 2f)));
            Pointer(TouchLocationState.Pressed, position);
            _game.Step(frames);
            Pointer(TouchLocationState.Released, position);
            _game.Step(10);
        }

        private void Tap(Control control)
        {
            System.Threading.Thread.Sleep(250); // a button ignores a second tap within its minimum tap time
            Press(control);
        }

        private T Page<T>()
        {
            var pages = (IList<Control>)typeof(Control).GetProperty("Children", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Field<Control>(Field<FlipView>(Home, "_flipView"), "_panel"));
            return _game.Invoke(() => pages.OfType<T>().Single());
        }

        private static void Call(object owner, string name)
        {
            owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, null);
        }

        private static T Field<T>(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }

            throw new MissingFieldException(name);
        }
    }
}
