using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Xunit;
using static MatchSolitaire.Tests.GameFixture;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// The program started again after its window closed. Each start loads the game and MonoGame afresh (their state is
    /// one per process), so it runs as a new process of the program does, on the same user data; the starts come after
    /// the Game collection's game has closed.
    /// </summary>
    [Collection("Start")]
    public class StartTests
    {
        [Fact]
        public void DealInProgressIsShownAgainWhenTheGameStartsAfterItsWindowClosed()
        {
            // Run 1 plays two moves of the journey deal; run 2 reopens it without moving, then
            // plays two moves of free play.
            var journey = Start<((int, int)[] Deals, int Points)>(nameof(PlayDeals), null, new[] { ("journey", 2) });
            var deals = Start<((int, int)[] Deals, int Points)>(nameof(PlayDeals), null, new[] { ("journey", 0), ("free", 2) });
            Assert.Equal(journey.Deals[0], deals.Deals[0]);
            // These are the 5 points run 1 queued as it closed, still queued when run 2 starts.
            Assert.Equal(5, deals.Points);
            // Run 3 must reopen the free play deal left by run 2, at the same seed and move count.
            Assert.Equal(deals.Deals[1], Start<((int, int)[] Deals, int Points)>(nameof(PlayDeals), null, new[] { ("free", 0) }).Deals[0]);
        }

        [Fact]
        public void SharedDealLinkPastTheTutorialIsPlayedAfterOneTapOnItsDialog()
        {
            Assert.True(Start<bool>(nameof(OpenOffTheRailsDeal), "https://links.example/play/3x1x5h+1234"));
        }

        /// <summary>Starts the program, with a link, and runs the method of this class in it.</summary>
        private static T Start<T>(string method, string link, params object[] args)
        {
            var tests = new StartContext().LoadFromAssemblyPath(typeof(StartTests).Assembly.Location);
            try
            {
                // The method is found in the freshly loaded copy, must be private and static, and
                // takes the link before the other arguments.
                return (T)tests.GetType(typeof(StartTests).FullName).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { link }.Concat(args).ToArray());
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the inner exception with its own stack, so the failing assertion shows;
                // the throw after it is never reached.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Starts each job's deal (the journey's furthest level or free play), plays its next moves, and closes the game with
        /// 5 team points queued (coins from cards; without a team no sync takes them). Answers the deals and the points
        /// queued once the game had started.
        /// </summary>
        private static ((int Seed, int Moves)[] Deals, int Points) PlayDeals(string link, (string Job, int Moves)[] jobs)
        {
            using (var game = new GameFixture(link))
            {
                // One frame lets the start run before the queued points are read.
                game.Step();
                // Read right after starting, so these are the points the previous run left queued.
                var points = game.Invoke(() => Field<int>(EventManager.Instance, "_queuedPoints"));
                var deals = new List<(int, int)>();
                foreach (var (job, moves) in jobs)
                {
                    if (job == "journey")
                    {
                        game.StartJourney(Journey.Main.FurthestLevelIndex);
                    }
                    else
                    {
                        // Page 3 is the free play page.
                        game.GoHome(3);
                        game.Tap(Field<Control>(game.Page<FreePlayFlipViewItem>(), "_startButton"));
                        game.AwaitPlay();
                    }

                    for (var i = 0; i < moves; i++)
                    {
                        game.Play(deal => deal.EnumerateUniqueMoves().Take(1));
                    }

                    deals.Add(game.Invoke(() => (Deal.Seed, Deal.MoveCount)));
                }

                game.Invoke(() =>
                {
                    // With no team the points stay queued; the queue is emptied first so exactly 5
                    // are left.
                    Settings.Instance.EventTeamId = 0;
                    EventManager.Instance.DequeueTeamPoints();
                    EventManager.Instance.QueueTeamPoints(5);
                });
                return (deals.ToArray(), points);
            }
        }

        /// <summary>Waits for the link's deal and its dialog, taps the dialog's button, then a card: true if it is selected.</summary>
        private static bool OpenOffTheRailsDeal(string link)
        {
            using (var game = new GameFixture(link))
            {
                // The seed is the one in the link, and the deal may take many frames to load.
                Assert.True(game.StepUntil(() => game.Game.Navigation.CurrentScene == SceneManager.PlayScene && Deal?.Seed == 1234, 1200));
                var dialog = Field<InstructionsView>(PlayArea, "_instructionsView");
                var ok = Field<Control>(dialog, "_okButton");
                Assert.True(game.StepUntil(() => dialog.Visible && ok.Visible && Field<TextBlock>(dialog, "_textBlock").Text.StartsWith("OFF THE RAILS")));
                // Gives the dialog time to finish appearing before its button is tapped.
                game.Step(60);
                game.Tap(ok);
                Assert.True(game.StepUntil(() => !dialog.Visible && PlayArea.Enabled && !Field<bool>(PlayArea, "_isStarting"), 60));

                game.TapCard(Deal.Board.PlayingStacks[0].TopCard);
                return game.Invoke(() => Field<List<CardStackView>>(PlayArea, "_selectedStackViews").Count > 0);
            }
        }

        /// <summary>Loads this assembly, the game's and MonoGame's afresh; the others are the process's.</summary>
        private sealed class StartContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                // Returning null leaves every other assembly to the default context, so those are
                // shared with the process.
                return name.Name == "MatchSolitaire" || name.Name == "MonoGame.Framework" ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
            }
        }
    }
}
