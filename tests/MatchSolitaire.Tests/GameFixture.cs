using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using MatchSolitaire.Client;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Xunit;
using Xunit.Abstractions;

// The game's settings and journey are one per process, and the running game's scenes handle their changes on the game
// thread: the tests run one at a time, the game's own last, so that no other test changes them under a running game; the
// tests that start the game anew come after its close.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("MatchSolitaire.Tests.GameLastOrderer", "MatchSolitaire.Tests")]

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// The real game, created once per test process and once per start of StartTests (it needs a display: run the tests
    /// under xvfb-run -a).
    /// It lives on its own thread, as the graphics context belongs to the thread that created it; tests reach it through
    /// <see cref="Invoke(Action)"/> and advance it frame by frame with <see cref="Step"/>.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        /// <summary>
        /// Filled by Invoke on the test thread and drained by WorkPump in each of the game's
        /// updates.
        /// </summary>
        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private readonly ManualResetEventSlim _stopped = new ManualResetEventSlim();
        /// <summary>
        /// Written by the game thread before _stopped is set. It is only read after _stopped and
        /// becomes the inner exception of the "stopped" error.
        /// </summary>
        private Exception _crash;

        public GameFixture() : this(null)
        {
        }

        /// <summary>Starts the game as the host does, with an Intent whose Data is the link (if any).</summary>
        internal GameFixture(string link)
        {
            // The game runs as the program does: started through the host's path (MainActivity.OnCreate runs it until
            // it exits); each update runs the work queued by Invoke.
            _thread = new Thread(() =>
            {
                try
                {
                    // The pump is added through the launch callback, so queued work runs inside
                    // the game's own updates.
                    global::Android.App.HostProgram.Launch(link, activity => GameMain.GameInstance.Components.Add(new WorkPump(GameMain.GameInstance, _work)));
                    // Launch returns once the game has exited. Disposing here keeps it on the
                    // thread that owns the graphics context.
                    GameMain.GameInstance.Dispose();
                }
                catch (Exception e)
                {
                    _crash = e;
                }

                // Set after both a normal exit and a crash, so every waiting Invoke returns.
                _stopped.Set();
            });
            // A background thread, so a game that never exits does not keep the test process
            // alive.
            _thread.IsBackground = true;
            _thread.Start();

            // This waits for the game's first update, so Game is set once the constructor returns.
            // If the game stopped first, the constructor throws.
            Invoke(() => { Game = GameMain.GameInstance; });
        }

        public GameMain Game { get; private set; }

        public void Invoke(Action action)
        {
            // Already on the game thread (an Invoke inside an Invoke): run it now.
            if (Thread.CurrentThread == _thread)
            {
                action();
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _work.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }

                    // Set after the catch, so the caller is released even when the action fails.
                    done.Set();
                });
                // Waiting on _stopped too means work still queued when the game exits or crashes
                // does not hang the caller.
                WaitHandle.WaitAny(new[] { done.WaitHandle, _stopped.WaitHandle });
                if (!done.IsSet)
                {
                    // On a normal exit there is no crash, and the inner exception is null.
                    throw new InvalidOperationException("The game has stopped.", _crash);
                }
            }

            if (error != null)
            {
                // Rethrown on the caller's thread, keeping the original stack trace.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public T Invoke<T>(Func<T> func)
        {
            var result = default(T);
            Invoke(() => { result = func(); });
            return result;
        }

        /// <summary>Lets the given number of frames (update and draw) run.</summary>
        public void Step(int frames = 1)
        {
            // WorkPump runs only work queued before each frame, so every empty action costs at
            // least one frame.
            for (int i = 0; i < frames; i++)
            {
                Invoke(() => { });
            }
        }

        /// <summary>Lets frames run until the condition holds (checked on the game thread); false if it never did.</summary>
        public bool StepUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (Invoke(condition))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>The play scene's view.</summary>
        public static PlayView PlayArea => Field<PlayView>(SceneManager.PlayScene, "_playView");

        /// <summary>The deal in the play scene.</summary>
        public static CardGame Deal => Field<CardGame>(PlayArea, "_game");

        public static T Field<T>(object owner, string name)
        {
            // GetField with NonPublic does not see private fields declared on base classes, so
            // each base type is searched in turn.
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

        public static object Call(object owner, string name, params object[] args)
        {
            // Unlike Field, this searches only what GetMethod returns for the object's type. An
            // overloaded name makes it throw.
            return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
        }

        /// <summary>A pointer event on the current scene at a window position, as GameBase dispatches the mouse's.</summary>
        public void Pointer(TouchLocationState state, Vector2 position, PointerButton button = PointerButton.Left)
        {
            Invoke(() => Game.Navigation.CurrentScene.DispatchPointerEvent(
                new PointerEventArgs(state, 1, position, true, 0, state == TouchLocationState.Released ? 0 : 1, 0, 0, button)));
            // One frame lets the scene act on the event.
            Step();
        }

        /// <summary>Presses at a window position and releases after the given frames (30 or more: a long press).</summary>
        public void TapAt(Vector2 position, int frames = 2, PointerButton button = PointerButton.Left)
        {
            Pointer(TouchLocationState.Pressed, position, button);
            Step(frames);
            Pointer(TouchLocationState.Released, position, button);
            Step(20);
        }

        /// <summary>Taps the middle of the card in the play view.</summary>
        public void TapCard(Card card)
        {
            TapAt(Invoke(() => PlayArea.ToViewportPosition(card.View.Position + new Vector2(card.View.Size.Width / 2f, card.View.Size.Height / 2f))));
        }

        /// <summary>Taps the middle of the control once it stands still in the window, as a player does.</summary>
        public void Tap(Control control, int frames = 2)
        {
            // (-1, -1) lies outside the viewport, so the first frame never counts. The position
            // must then repeat across two frames inside the viewport.
            var position = new Vector2(-1);
            Assert.True(StepUntil(() =>
            {
                var last = position;
                position = control.ToViewportPosition(new Vector2(control.Size.Width / 2f, control.Size.Height / 2f));
                return position == last && Game.GraphicsDevice.Viewport.Bounds.Contains(position);
            }));
            Thread.Sleep(300); // a button ignores a second tap within its minimum tap time
            TapAt(position, frames);
        }

        /// <summary>
        /// Goes back to the home scene, on the given page with its first-visit tips dismissed; progress restored from the
        /// server (level 60) shows all its pages and buttons.
        /// </summary>
        public JourneyStartScene GoHome(int page = 1)
        {
            var home = SceneManager.JourneyStartScene;
            Invoke(() =>
            {
                while (Game.Navigation.CanNavigateBack)
                {
                    Game.Navigation.NavigateBack();
                }

                // At least level 60, whatever the synced level was.
                Settings.Instance.SyncedLevelIndex = Math.Max(60, Settings.Instance.SyncedLevelIndex);
                Journey.Main.SyncLevelIndex();
            });
            for (var i = 0; i < 2; i++)
            {
                Assert.True(StepUntil(() =>
                {
                    (home.ModalControl as InstructionsView)?.Hide();
                    return Game.Navigation.CurrentScene == home && home.ModalControl == null;
                }));
                Invoke(() =>
                {
                    Field<FlipView>(home, "_flipView").ScrollToPage(page, TimeSpan.Zero);
                    var main = Field<MainFlipViewItem>(home, "_mainFlipViewItem");
                    Call(main, "UpdateState");
                    main.UpdateChallengeButtons();
                });
                Step(30);
            }

            return home;
        }

        /// <summary>The home scene's page of the given type.</summary>
        public T Page<T>()
        {
            var pages = (IList<Control>)typeof(Control).GetProperty("Children", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Field<Control>(Field<FlipView>(SceneManager.JourneyStartScene, "_flipView"), "_panel"));
            return Invoke(() => pages.OfType<T>().Single());
        }

        /// <summary>Starts the journey's current level, or the given one, with the main page's level button.</summary>
        public void StartJourney(int? level = null)
        {
            var main = Field<MainFlipViewItem>(GoHome(), "_mainFlipViewItem");
            Invoke(() => Journey.Main.SetCurrentLevelIndex(level ?? Journey.Main.CurrentLevelIndex));
            Tap(Field<Control>(main, "_levelButton"));
            AwaitPlay();
        }

        /// <summary>Waits for the play scene's game to have started, its tips dismissed as the player's first tap would.</summary>
        public void AwaitPlay()
        {
            Assert.True(StepUntil(() =>
            {
                (SceneManager.PlayScene.ModalControl as InstructionsView)?.Hide();
                return Game.Navigation.CurrentScene == SceneManager.PlayScene && PlayArea.Enabled && !Field<bool>(PlayArea, "_isStarting");
            }, 1200));
            Step(30);
        }

        /// <summary>
        /// Starts a one-suit Match 3 deal on the Levels track: columns [3 A] [3 2] [3 2 A] [2 A], top cards last; the ace
        /// of column 0 holds the collectible.
        /// </summary>
        public void StartDeal(GameType gameType = GameType.Open, CollectibleId collectible = CollectibleId.None)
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
            // Cards are laid row by row: deck index = row × ColumnCount + column. Columns past the
            // four listed, and rows past a column's cards, get null.
            for (var row = 0; row < 3; row++)
            {
                for (var column = 0; column < game.ColumnCount; column++)
                {
                    var values = column < columns.Length ? columns[column] : new CardValue[0];
                    deck.Add(row < values.Length ? new Card(CardSuit.Hearts, values[row]) : null);
                }
            }

            // Index ColumnCount is row 1, column 0: the ace on top of column [3 A].
            deck[game.ColumnCount].CollectibleId = collectible;
            game.Deal(deck, null);

            // The play scene is shown first: its arrival disables the view until a game has started. A won game's
            // results are closed as CONTINUE does.
            Invoke(() =>
            {
                if (Game.Navigation.CurrentScene != SceneManager.PlayScene)
                {
                    Game.Navigation.NavigateTo(SceneManager.PlayScene);
                }
            });
            Step(60);
            Invoke(() =>
            {
                // Hides a previous won deal's results before the new level starts.
                Field<GameOverView>(PlayArea, "_gameOverView").Visible = false;
                PlayArea.StartLevel(LevelGenerator.Level1, game);
            });
            AwaitPlay();
            Invoke(() =>
            {
                (SceneManager.PlayScene.ModalControl as InstructionsView)?.Hide();
                // Type.Missing lets the optional parameter take its default through reflection.
                Call(PlayArea, "ClearHints", Type.Missing);
                Call(PlayArea, "UpdateRedoButtonState"); // the last deal's redo half closes: nothing to redo yet
            });
            Step(10);
        }

        /// <summary>Plays the moves in the play scene, as the autoplay button does.</summary>
        public void Play(Func<CardGame, IEnumerable<CardMove>> moves)
        {
            Task task = null;
            // The moves are computed from the play scene's current deal on the game thread.
            Invoke(() => task = (Task)Call(PlayArea, "PlaybackMoves", moves(Deal).ToList(), 0.02));
            Assert.True(StepUntil(() => task.IsCompleted, 3000));
            // Rethrows a failed playback here.
            task.GetAwaiter().GetResult();
            Step(30);
        }

        /// <summary>Syncs with the server, as the game does on its thread.</summary>
        public void Sync()
        {
            // A sync that the game runs by itself refuses another until it has ended.
            var synced = false;
            // Up to five tries. Each waits 30 frames first, and a refused sync gives false and is
            // tried again.
            for (var i = 0; i < 5 && !synced; i++)
            {
                Task<bool> sync = null;
                Step(30);
                Invoke(() =>
                {
                    GameClient.Instance.ResetSyncTimer();
                    sync = GameClient.Instance.SyncProgressAsync();
                });
                Assert.True(StepUntil(() => sync.IsCompleted));
                synced = sync.Result;
            }

            Assert.True(synced);
            Step(30);
        }

        /// <summary>Makes the game another device: it forgets its credentials, so its next call gets a new account.</summary>
        public static void SwitchDevice()
        {
            // Credentials are removed from both the key chain and the settings, along with the
            // invitation code.
            var keyChain = new NorreTo.KeyChain.KeyChain("com.draritia.matchsolitaire");
            keyChain.RemoveValue("accessToken");
            keyChain.RemoveValue("proofKey");
            Settings.Instance.AccessToken = null;
            Settings.Instance.ProofKey = null;
            Settings.Instance.InvitationCode = 0;
            GameClient.Instance.ResetSyncTimer();
        }

        public void Dispose()
        {
            // Only a running game is asked to exit; Invoke on a stopped one throws.
            if (!_stopped.IsSet)
            {
                Invoke(() => Game.Exit());
            }

            // Waits until Launch has returned and the game has been disposed.
            _thread.Join();
        }

        /// <summary>
        /// Runs the queued work on the game thread, as part of each update.
        /// </summary>
        private sealed class WorkPump : Microsoft.Xna.Framework.GameComponent
        {
            private readonly BlockingCollection<Action> _work;

            public WorkPump(Microsoft.Xna.Framework.Game game, BlockingCollection<Action> work) : base(game)
            {
                _work = work;
            }

            public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
            {
                // Only the work queued before this frame: work queued while it runs waits for the next frame.
                for (var count = _work.Count; count > 0 && _work.TryTake(out var action); count--)
                {
                    action();
                }
            }
        }
    }

    /// <summary>
    /// One GameFixture is shared by every class in the "Game" collection.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    public class GameLastOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // IndexOf gives −1 for other collections, 0 for "Game" and 1 for "Start". So all
            // others run first, then "Game", then "Start".
            return testCollections.OrderBy(collection => Array.IndexOf(new[] { "Game", "Start" }, collection.DisplayName));
        }
    }
}
