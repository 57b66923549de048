using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using MatchSolitaire.View;
using Xunit;
using Xunit.Abstractions;

// The game's settings and journey are one per process, and the running game's scenes handle their changes on the game
// thread: the tests run one at a time, the game's own last, so that no other test changes them under a running game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("MatchSolitaire.Tests.GameLastOrderer", "MatchSolitaire.Tests")]

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// The real game, created once per test process (it needs a display: run the tests under xvfb-run -a).
    /// It lives on its own thread, as the graphics context belongs to the thread that created it; tests reach it through
    /// <see cref="Invoke(Action)"/> and advance it frame by frame with <see cref="Step"/>.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private readonly ManualResetEventSlim _stopped = new ManualResetEventSlim();
        private Exception _crash;

        public GameFixture()
        {
            // The game runs as the program does: started through the host's path (MainActivity.OnCreate runs it until
            // it exits); each update runs the work queued by Invoke.
            _thread = new Thread(() =>
            {
                try
                {
                    global::Android.App.HostProgram.Launch(null, activity => GameMain.GameInstance.Components.Add(new WorkPump(GameMain.GameInstance, _work)));
                    GameMain.GameInstance.Dispose();
                }
                catch (Exception e)
                {
                    _crash = e;
                }

                _stopped.Set();
            });
            _thread.IsBackground = true;
            _thread.Start();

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

                    done.Set();
                });
                WaitHandle.WaitAny(new[] { done.WaitHandle, _stopped.WaitHandle });
                if (!done.IsSet)
                {
                    throw new InvalidOperationException("The game has stopped.", _crash);
                }
            }

            if (error != null)
            {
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

        public void Dispose()
        {
            if (!_stopped.IsSet)
            {
                Invoke(() => Game.Exit());
            }

            _thread.Join();
        }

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

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    public class GameLastOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(collection => collection.DisplayName == "Game");
        }
    }
}
