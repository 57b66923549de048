using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MatchSolitaire.Client;
using MatchSolitaire.Store;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>The menu scenes (store, community, gifts, link, about) and the statistics view, with the server stand-in.</summary>
    [Collection("Game")]
    public class MenuTests : IClassFixture<ServerFixture>
    {
        private readonly GameFixture _game;

        public MenuTests(GameFixture game)
        {
            _game = game;
            SwitchDevice();
        }

        [Fact]
        public void StatisticsViewShowsRankFromServerAndATapClosesIt()
        {
            var home = GoHome();
            _game.Invoke(() => home.ShowStatisticsView());
            var stats = Field<StatisticsView>(home, "_statisticsView");
            Assert.True(_game.StepUntil(() => Field<Label>(stats, "_rank").Text is string rank && rank.StartsWith("#") && rank != "#0"));
            Tap(stats);
            Assert.False(_game.Invoke(() => stats.Visible));
        }

        [Fact]
        public void StoreShowsTilesAndAPurchaseIsUnavailableAndGrantsNothing()
        {
            Tap(Field<Control>(GoHome(), "_coinView"));
            var store = Await<StoreScene>();
            var tile = _game.Invoke(() => Field<List<StoreTileView>>(store, "_tileViews").First(t => t.ProductId == StoreProductInfo.Coins150.ProductId && t.Visible));
            int coins = _game.Invoke(() => Journey.Main.CoinCount);
            Assert.Equal(InAppPurchaseResult.Failed, InAppPurchaseManager.Instance.PurchaseProductAsync(new InAppPurchaseProduct(tile.ProductId, "$1")).Result);
            _game.Step(5);
            Assert.Equal(coins, _game.Invoke(() => Journey.Main.CoinCount));
        }

        [Fact]
        public void CommunityLinksAndInviteOpenTheirTargets()
        {
            var scene = Open<CommunityScene>(home => home.ShowCommunityView());
            string opened = Opened(() =>
            {
                foreach (var text in new[] { "CHAT", "WATCH", "FOLLOW", "RATE", "INVITE" })
                {
                    Tap(Button(scene, text));
                }
                var instructions = Field<InstructionsView>(scene, "_instructionsView");
                Assert.True(_game.StepUntil(() => instructions.Visible));
                Tap(Field<Control>(instructions, "_okButton"));
                _game.StepUntil(() => false, 60);
            });
            foreach (var target in new[] { "discord.gg", "twitch.tv", "facebook.com", "market://details", "download?ref=" })
            {
                Assert.Contains(target, opened);
            }
        }

        [Fact]
        public void AboutLinksOpenHelpMailGamesAndCredits()
        {
            var scene = Open<AboutScene>(home => home.ShowAboutView());
            string opened = Opened(() => Array.ForEach(new[] { "HELP", "SUPPORT", "GAMES", "CREDITS" }, text => Tap(Button(scene, text))));
            Assert.Contains("help.example", opened);
            Assert.Contains("mailto:", opened);
            Assert.Contains("games.example", opened);
            Await<CreditsScene>();
        }

        [Fact]
        public void GiftIsSentReSharedFromHistoryAndRedeemedByAnotherPlayer()
        {
            _game.Invoke(() => Journey.Main.CollectReward(Reward.CreateCoinReward(30)));
            int coins = _game.Invoke(() => Journey.Main.CoinCount);
            var community = Open<CommunityScene>(home => home.ShowCommunityView());
            Tap(Button(community, "GIFT"));
            var send = Await<GiftSendScene>();
            _game.Invoke(() => Field<NumberKeypad>(send, "_numberKeypad").SetValue(30));
            string sent = Opened(() => Tap(Field<Control>(send, "_sendButton")));
            Await<CommunityScene>();
            Assert.Equal(coins - 30, _game.Invoke(() => Journey.Main.CoinCount));
            string code = Regex.Match(sent, @"redeem\?code=(\d+)").Groups[1].Value;

            Tap(Button(community, "GIFT"));
            Tap(Field<Control>(Await<GiftSendScene>(), "_historyButton"));
            var tiles = Field<List<GiftTileView>>(Await<GiftHistoryScene>(), "_tileViews");
            Assert.True(_game.StepUntil(() => tiles.Count == 1));
            _game.Step(30);
            Assert.Contains("redeem?code=" + code, Opened(() => Tap(tiles[0])));

            SwitchDevice();
            coins = _game.Invoke(() => Journey.Main.CoinCount);
            Tap(Button(OpenSettings(), "REDEEM"));
            var redeem = Await<GiftRedeemScene>();
            _game.Invoke(() => Field<NumberKeypad>(redeem, "_numberKeypad").SetValue(ulong.Parse(code)));
            Tap(Field<Control>(redeem, "_sendButton"));
            Await<SettingsScene>();
            Assert.Equal(coins + 30, _game.Invoke(() => Journey.Main.CoinCount));
        }

        [Fact]
        public void LinkCodeFromOldDeviceLinksTheNewOneAndRestoreSyncs()
        {
            Tap(Button(OpenSettings(), "LINK"));
            Tap(Button(Await<LinkScene>(), "OLD DEVICE"));
            var view = Await<LinkViewCodeScene>();
            Assert.True(_game.StepUntil(() => Field<Label>(view, "_codeLabel").Text.Length == 14));
            ulong code = ulong.Parse(_game.Invoke(() => Field<Label>(view, "_codeLabel").Text));

            SwitchDevice();
            Tap(Button(OpenSettings(), "LINK"));
            Tap(Button(Await<LinkScene>(), "NEW DEVICE"));
            var enter = Await<LinkEnterCodeScene>();
            var instructions = Field<InstructionsView>(enter, "_instructionsView");
            void Answer(string start, ulong? entered = null)
            {
                if (entered != null)
                {
                    _game.Invoke(() => Field<NumberKeypad>(enter, "_numberKeypad").SetValue(entered.Value));
                    Tap(Field<Control>(enter, "_linkButton"));
                }
                Assert.True(_game.StepUntil(() => instructions.Visible && Field<TextBlock>(instructions, "_textBlock").Text.StartsWith(start)), start);
                Tap(Field<Control>(instructions, "_okButton"));
            }
            Answer("LINKING A DEVICE IS A PERMANENT");
            Answer("ENTER THE LINK CODE");
            Answer("THAT ISN'T A VALID LINK CODE", code ^ 1); // the Verhoeff check digit catches a wrong digit
            Answer("DEVICE SUCCESSFULLY LINKED.", code);
            Assert.True(_game.StepUntil(() => _game.Game.Navigation.CurrentScene == SceneManager.JourneyStartScene));

            var settings = OpenSettings();
            _game.Invoke(() => { Settings.Instance.SyncedLevelIndex = -5; GameClient.Instance.ResetSyncTimer(); });
            Tap(Button(settings, "RESTORE PURCHASES"));
            Assert.True(_game.StepUntil(() => Settings.Instance.SyncedLevelIndex != -5));
        }

        private Scene OpenSettings() => Open<SettingsScene>(home => home.ShowSettingsView());

        private Scene Open<T>(Action<JourneyStartScene> show)
        {
            var home = GoHome();
            _game.Invoke(() => show(home));
            return Await<T>();
        }

        private Scene Await<T>()
        {
            Assert.True(_game.StepUntil(() => _game.Game.Navigation.CurrentScene is T), typeof(T).Name);
            _game.Step(30);
            return _game.Invoke(() => _game.Game.Navigation.CurrentScene);
        }

        /// <summary>Makes the game another device: it forgets its credentials, so its next call gets a new account.</summary>
        private void SwitchDevice()
        {
            _game.Invoke(() =>
            {
                var keyChain = new NorreTo.KeyChain.KeyChain("com.draritia.matchsolitaire");
                keyChain.RemoveValue("accessToken");
                keyChain.RemoveValue("proofKey");
                Settings.Instance.AccessToken = null;
                Settings.Instance.ProofKey = null;
                Settings.Instance.InvitationCode = 0;
                GameClient.Instance.ResetSyncTimer();
            });
            Task.Run(() => GameClient.Instance.SyncProgressAsync()).Wait(TimeSpan.FromSeconds(30)); // the new account first
            _game.Step(30);
        }

        private string Opened(Action action)
        {
            var writer = new StringWriter();
            var previous = Console.Error;
            Console.SetError(TextWriter.Synchronized(writer));
            try
            {
                action();
                _game.Step(5);
            }
            finally
            {
                Console.SetError(previous);
            }

            return writer.ToString();
        }

        private Control Button(Scene scene, string text)
        {
            return _game.Invoke(() => Field<StackLayout>(scene, "_layout").Children.OfType<TextButton>().Single(b => b.Text == text));
        }

        private JourneyStartScene GoHome()
        {
            while (_game.Invoke(() => _game.Game.Navigation.CurrentScene != SceneManager.JourneyStartScene && _game.Game.Navigation.NavigateBack()))
            {
                _game.Step(30);
            }

            return (JourneyStartScene)Await<JourneyStartScene>();
        }

        private void Tap(Control control)
        {
            foreach (var state in new[] { TouchLocationState.Pressed, TouchLocationState.Released })
            {
                _game.Invoke(() =>
                {
                    var position = control.ToViewportPosition(new Vector2(control.Size.Width / 2f, control.Size.Height / 2f));
                    _game.Game.Navigation.CurrentScene.DispatchPointerEvent(new PointerEventArgs(state, 1, position, false, 0, state == TouchLocationState.Pressed ? 1 : 0, 0));
                });
                _game.Step(2);
            }

            Thread.Sleep(300); // a button ignores a second tap within its minimum tap time
        }

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
