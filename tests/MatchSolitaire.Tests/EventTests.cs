/*
 * Drives the weekend team event through the running game's screens, against a server fixture
 * restarted on a chosen day. StartDay sets the server's date and can make the game a new player by
 * dropping its credentials, then syncs. The first test takes one account through the whole event:
 * it picks a team, buys a ticket, scores a coin and claims the prize after the weekend. The second
 * test shows that a new player with no team gets no event once it has ended.
 */
using System;
using System.Linq;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using NorreTo.Game;
using Xunit;
using static MatchSolitaire.Tests.GameFixture;

namespace MatchSolitaire.Tests
{
    /// <summary>The weekend team event with the server stand-in, which takes the day it is given as today.</summary>
    [Collection("Game")]
    public class EventTests : IClassFixture<ServerFixture>
    {
        private readonly GameFixture _game;
        private readonly ServerFixture _server;

        public EventTests(GameFixture game, ServerFixture server)
        {
            _game = game;
            _server = server;
            // xUnit builds the class anew for each test, so these flags are set before every test,
            // not only once.
            HintFlags.HasShownTeamEventChooseHint.Value = true;
            HintFlags.HasShownTeamEventTicketHint.Value = true;
            HintFlags.HasShownTeamEventScoringHint.Value = true;
            HintFlags.HasShownTeamEventNextHint.Value = true;
        }

        private static EventManager Event => EventManager.Instance;

        /// <summary>This weekend's Saturday (or today's weekend day): the event is open.</summary>
        private static DateTime Weekend
        {
            get
            {
                var today = DateTime.UtcNow.Date;
                // DayOfWeek runs from Sunday = 0 to Saturday = 6, so a Wednesday adds 6 - 3 = 3
                // days and a Saturday adds 0. The result is never before today.
                return today.DayOfWeek == DayOfWeek.Sunday ? today : today.AddDays(DayOfWeek.Saturday - today.DayOfWeek);
            }
        }

        [Fact]
        public void PlayerOnATeamBuysATicketScoresWithCoinsFromCardsAndClaimsThePrize()
        {
            StartDay(Weekend);
            Assert.True(Event.CanSelectTeam);
            var home = _game.GoHome();
            var eventView = Field<EventView>(home, "_eventView");
            _game.Tap(Field<Control>(Field<MainFlipViewItem>(home, "_mainFlipViewItem"), "_eventButton"));
            Assert.True(_game.StepUntil(() => eventView.Visible));
            // Single throws unless exactly one of the four team buttons reads HEARTS; the next
            // assertion expects it to be team 1.
            var hearts = _game.Invoke(() => new[] { "_team1Button", "_team2Button", "_team3Button", "_team4Button" }.Select(name => Field<TextButton>(eventView, name)).Single(b => b.Text == "HEARTS"));
            _game.Tap(hearts);
            Assert.True(_game.StepUntil(() => Event.TeamId == 1 && Field<Control>(eventView, "_buyButton").Visible, 1200));

            // Grants 100 coins so the ticket can be bought; the check after the purchase shows it
            // costs exactly 100.
            _game.Invoke(() => Journey.Main.CollectReward(Reward.CreateCoinReward(100)));
            var coins = _game.Invoke(() => Journey.Main.CoinCount);
            _game.Tap(Field<Control>(eventView, "_buyButton"));
            Assert.True(_game.StepUntil(() => Event.TicketCount == 1, 1200));
            Assert.Equal(coins - 100, _game.Invoke(() => Journey.Main.CoinCount));

            // A coin on a card, collected with its match, counts for the team at the next sync.
            _game.Sync();
            // The score after a sync, as the base for the coin collected below.
            var score = Event.Team1Score;
            _game.StartDeal(collectible: CollectibleId.Coin);
            // The deal's columns are [3 A] [3 2] [3 2 A] [2 A], so the tops of columns 0, 2 and 3
            // are three aces, a Match 3. Column 0's ace carries the coin, which leaves coins - 100
            // + 1 = coins - 99.
            foreach (var column in new[] { 0, 2, 3 })
            {
                _game.TapCard(Deal.Board.PlayingStacks[column].TopCard);
            }

            Assert.Equal(coins - 99, _game.Invoke(() => Journey.Main.CoinCount));
            _game.Sync();
            Assert.Equal(score + 1, Event.Team1Score);

            // After the weekend the winning team's ticket holders share the jackpot.
            StartDay(Weekend.AddDays(3), newPlayer: false);
            Assert.True(Event.CanClaimReward);
            coins = _game.Invoke(() => Journey.Main.CoinCount);
            _game.GoHome();
            _game.Tap(Field<Control>(Field<MainFlipViewItem>(home, "_mainFlipViewItem"), "_eventButton"));
            Assert.True(_game.StepUntil(() => Field<Control>(eventView, "_claimButton").Visible));
            _game.Tap(Field<Control>(eventView, "_claimButton"));
            Assert.True(_game.StepUntil(() => Journey.Main.CoinCount == coins + 100, 1200));
        }

        [Fact]
        public void PlayerWithoutATeamIsShownNoEventOnceItIsOver()
        {
            // A new player after the weekend, who never joined a team.
            StartDay(Weekend.AddDays(3));
            Assert.False(Event.IsComplete);
            var home = _game.GoHome();
            var eventButton = Field<Control>(Field<MainFlipViewItem>(home, "_mainFlipViewItem"), "_eventButton");
            Assert.False(_game.Invoke(() => eventButton.Visible));
            // Tapping the hidden button must not open the event view.
            _game.Tap(eventButton);
            Assert.False(_game.Invoke(() => Field<EventView>(home, "_eventView").Visible));
        }

        /// <summary>Starts the server's day, as a new player or the same one, and syncs with it.</summary>
        private void StartDay(DateTime today, bool newPlayer = true)
        {
            // The server fixture takes the day as a yyyy-MM-dd string.
            _server.Restart(today.ToString("yyyy-MM-dd"));
            if (newPlayer)
            {
                // Runs on the game thread, so the game's settings change between its frames.
                _game.Invoke(SwitchDevice);
            }

            _game.Sync();
        }
    }
}
