/*
 * Drives the menu scenes that open from the title page: store, community, gifts, link, about and
 * settings, plus the statistics view. The tests use a server fixture. The constructor calls
 * NewDevice, so each test starts on a new device with a new account. Opened captures what the game
 * writes to Console.Error while an action runs, and the tests search that text for the targets the
 * game opened. Open, Await and Button find scenes and buttons by type, private field and label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MatchSolitaire.Client;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Xunit;
using static MatchSolitaire.Tests.GameFixture;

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
            NewDevice();
        }

        [Fact]
        public void StatisticsViewShowsRankFromServerAndATapClosesIt()
        {
            var home = _game.GoHome();
            _game.Tap(Field<Control>(Field<MainFlipViewItem>(home, "_mainFlipViewItem"), "_statsButton"));
            var stats = Field<StatisticsView>(home, "_statisticsView");
            // The rank is taken to have come from the server once the label holds a string that
            // starts with "#" and is not "#0".
            Assert.True(_game.StepUntil(() => Field<Label>(stats, "_rank").Text is string rank && rank.StartsWith("#") && rank != "#0"));
            // A tap anywhere on the statistics view closes it.
            _game.Tap(stats);
            Assert.False(_game.Invoke(() => stats.Visible));
        }

        [Fact]
        public void StoreTileTappedGrantsNothingWithoutPayment()
        {
            _game.Tap(Field<Control>(_game.GoHome(), "_coinView"));
            var store = Await<StoreScene>();
            // The invitation and send-coins products are left out, so the tile chosen is the first
            // visible one that is neither.
            var free = new[] { StoreProductInfo.Invitation.ProductId, StoreProductInfo.SendCoins.ProductId };
            var tile = _game.Invoke(() => Field<List<StoreTileView>>(store, "_tileViews").First(t => t.Visible && !free.Contains(t.ProductId)));
            int coins = _game.Invoke(() => Journey.Main.CoinCount);
            _game.Tap(tile);
            _game.Step(30);
            // Without payment, the coin count and the ads-removed flag must stay as they were.
            Assert.Equal(coins, _game.Invoke(() => Journey.Main.CoinCount));
            Assert.False(_game.Invoke(() => Journey.Main.IsAdsRemovedPurchased));
        }

        [Fact]
        public void CommunityLinksAndInviteOpenTheirTargets()
        {
            var scene = Open<CommunityScene>("_contactButton");
            string opened = Opened(() =>
            {
                // The buttons are found by their exact labels and tapped in this order.
                foreach (var text in new[] { "CHAT", "WATCH", "FOLLOW", "RATE", "INVITE" })
                {
                    _game.Tap(Button(scene, text));
                }
                // After these taps an instructions view appears, and it must be dismissed before
                // the open requests are complete.
                var instructions = Field<InstructionsView>(scene, "_instructionsView");
                Assert.True(_game.StepUntil(() => instructions.Visible));
                _game.Tap(Field<Control>(instructions, "_okButton"));
                // The condition is always false, so this simply steps the full 60 frames before
                // the capture stops.
                _game.StepUntil(() => false, 60);
            });
            // Each expected target must appear somewhere in the captured text.
            foreach (var target in new[] { "discord.gg", "twitch.tv", "facebook.com", "market://details", "download?ref=" })
            {
                Assert.Contains(target, opened);
            }
        }

        [Fact]
        public void AboutLinksOpenHelpMailGamesAndCredits()
        {
            var scene = Open<AboutScene>("_aboutButton");
            string opened = Opened(() => Array.ForEach(new[] { "HELP", "SUPPORT", "GAMES", "CREDITS" }, text => _game.Tap(Button(scene, text))));
            Assert.Contains("help.example", opened);
            Assert.Contains("mailto:", opened);
            Assert.Contains("games.example", opened);
            // CREDITS opens a scene inside the game rather than an outside target, so it is
            // checked by scene type.
            Await<CreditsScene>();
        }

        [Fact]
        public void GiftIsSentReSharedFromHistoryAndRedeemedByAnotherPlayer()
        {
            // Grants 30 coins, so a gift of 30 is affordable from any starting balance.
            _game.Invoke(() => Journey.Main.CollectReward(Reward.CreateCoinReward(30)));
            int coins = _game.Invoke(() => Journey.Main.CoinCount);
            var community = Open<CommunityScene>("_contactButton");
            _game.Tap(Button(community, "GIFT"));
            var send = Await<GiftSendScene>();
            _game.Invoke(() => Field<NumberKeypad>(send, "_numberKeypad").SetValue(30));
            // Sending the gift writes a link carrying the redeem code, and the test captures that
            // link.
            string sent = Opened(() => _game.Tap(Field<Control>(send, "_sendButton")));
            Await<CommunityScene>();
            Assert.Equal(coins - 30, _game.Invoke(() => Journey.Main.CoinCount));
            // If the captured text holds no redeem link, the group value is empty and the later
            // ulong.Parse throws.
            string code = Regex.Match(sent, @"redeem\?code=(\d+)").Groups[1].Value;

            _game.Tap(Button(community, "GIFT"));
            _game.Tap(Field<Control>(Await<GiftSendScene>(), "_historyButton"));
            var tiles = Field<List<GiftTileView>>(Await<GiftHistoryScene>(), "_tileViews");
            // The history of this device must hold exactly the one gift sent above.
            Assert.True(_game.StepUntil(() => tiles.Count == 1));
            _game.Step(30);
            // Tapping the history tile must share the same code again.
            Assert.Contains("redeem?code=" + code, Opened(() => _game.Tap(tiles[0])));

            // A second device, with a new account, redeems the code and must gain exactly the 30
            // coins sent.
            NewDevice();
            coins = _game.Invoke(() => Journey.Main.CoinCount);
            _game.Tap(Button(OpenSettings(), "REDEEM"));
            var redeem = Await<GiftRedeemScene>();
            _game.Invoke(() => Field<NumberKeypad>(redeem, "_numberKeypad").SetValue(ulong.Parse(code)));
            _game.Tap(Field<Control>(redeem, "_sendButton"));
            Await<SettingsScene>();
            Assert.Equal(coins + 30, _game.Invoke(() => Journey.Main.CoinCount));
        }

        [Fact]
        public void LinkCodeFromOldDeviceLinksTheNewOneAndRestoreSyncs()
        {
            _game.Tap(Button(OpenSettings(), "LINK"));
            _game.Tap(Button(Await<LinkScene>(), "OLD DEVICE"));
            var view = Await<LinkViewCodeScene>();
            // The link code is read only once its label has reached its full length of 14
            // characters.
            Assert.True(_game.StepUntil(() => Field<Label>(view, "_codeLabel").Text.Length == 14));
            ulong code = ulong.Parse(_game.Invoke(() => Field<Label>(view, "_codeLabel").Text));

            NewDevice();
            _game.Tap(Button(OpenSettings(), "LINK"));
            _game.Tap(Button(Await<LinkScene>(), "NEW DEVICE"));
            var enter = Await<LinkEnterCodeScene>();
            var instructions = Field<InstructionsView>(enter, "_instructionsView");
            // Answer optionally types a code and taps link. It then waits for an instructions
            // message that starts with the given text, passing that text as the failure message,
            // and dismisses the message with OK.
            void Answer(string start, ulong? entered = null)
            {
                if (entered != null)
                {
                    _game.Invoke(() => Field<NumberKeypad>(enter, "_numberKeypad").SetValue(entered.Value));
                    _game.Tap(Field<Control>(enter, "_linkButton"));
                }
                Assert.True(_game.StepUntil(() => instructions.Visible && Field<TextBlock>(instructions, "_textBlock").Text.StartsWith(start)), start);
                _game.Tap(Field<Control>(instructions, "_okButton"));
            }
            // The first two messages appear without any code being typed.
            Answer("LINKING A DEVICE IS A PERMANENT");
            Answer("ENTER THE LINK CODE");
            // XOR with 1 changes only the last decimal digit, by exactly one (for example a final
            // 4 becomes 5, and 5 becomes 4).
            Answer("THAT ISN'T A VALID LINK CODE", code ^ 1); // the Verhoeff check digit catches a wrong digit
            var valid = VerhoeffCheckDigitEncoding.EncodeValueWithCheckDigit(2111381949380);
            // The characters at positions 8 and 9 of a valid encoded value are swapped, and
            // everything else is kept.
            Answer("THAT ISN'T A VALID LINK CODE", ulong.Parse(valid.Substring(0, 8) + valid[9] + valid[8] + valid.Substring(10))); // and a swap of two adjacent digits
            Answer("DEVICE SUCCESSFULLY LINKED.", code);
            Assert.True(_game.StepUntil(() => _game.Game.Navigation.CurrentScene == SceneManager.JourneyStartScene));

            var settings = OpenSettings();
            // Setting the synced level to -5 and resetting the sync timer lets the test tell that
            // restore ran: the value changes once a sync completes.
            _game.Invoke(() => { Settings.Instance.SyncedLevelIndex = -5; GameClient.Instance.ResetSyncTimer(); });
            _game.Tap(Button(settings, "RESTORE PURCHASES"));
            Assert.True(_game.StepUntil(() => Settings.Instance.SyncedLevelIndex != -5));
        }

        private Scene OpenSettings() => Open<SettingsScene>("_settingsButton");

        /// <summary>Opens a scene with the title page's button.</summary>
        private Scene Open<T>(string button)
        {
            _game.GoHome(0);
            _game.Tap(Field<Control>(_game.Page<TitleFlipViewItem>(), button));
            return Await<T>();
        }

        /// <summary>
        /// Waits until the current scene is a T, naming the type in the failure message. It then
        /// steps 30 frames so the scene can settle before it is returned.
        /// </summary>
        private Scene Await<T>()
        {
            Assert.True(_game.StepUntil(() => _game.Game.Navigation.CurrentScene is T), typeof(T).Name);
            _game.Step(30);
            return _game.Invoke(() => _game.Game.Navigation.CurrentScene);
        }

        /// <summary>Makes the game another device, with a new account.</summary>
        private void NewDevice()
        {
            _game.Invoke(SwitchDevice);
            _game.Sync();
        }

        /// <summary>
        /// Console.Error is replaced with a synchronized writer while the action and 5 further
        /// steps run. The finally block restores the previous writer even when the action throws.
        /// </summary>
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
            // Single throws if the scene's layout has no TextButton with exactly this text, or has
            // more than one.
            return _game.Invoke(() => Field<StackLayout>(scene, "_layout").Children.OfType<TextButton>().Single(b => b.Text == text));
        }
    }
}
