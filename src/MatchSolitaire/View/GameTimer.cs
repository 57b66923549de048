using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Schedules delayed actions that are run during game updates.
    /// </summary>
    /// <remarks>
    /// A GameTimer can be used to schedule executions of a delegate on the game update loop.
    /// It is not intended for repeated execution, merely for simple delayed execution.
    /// </remarks>
    public sealed class GameTimer
    {
        private ComponentCollection _timers;

        private TimeSpan _totalGameTime;

        /// <summary>
        /// Initializes a new instance of GameTimer class, using TimeSpan values, 
        /// to measure time intervals.
        /// </summary>
        public GameTimer()
        {
            _timers = new ComponentCollection(0);
        }

        #region Properties

        /// <summary>
        /// Gets the total game time as of the last update.
        /// </summary>
        public TimeSpan TotalGameTime
        {
            get { return _totalGameTime; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Delays the execution of an action for the specified number of seconds.
        /// </summary>
        public void DelaySeconds(double seconds, Action action = null)
        {
            Delay(TimeSpan.FromSeconds(seconds), action);
        }

        /// <summary>
        /// Delays the execution of an action for the specified number of milliseconds.
        /// </summary>
        public void DelayMilliseconds(double milliseconds, Action action = null)
        {
            Delay(TimeSpan.FromMilliseconds(milliseconds), action);
        }

        /// <summary>
        /// Delays the execution of an action for the specified time span.
        /// </summary>
        public void Delay(TimeSpan duration, Action action = null)
        {
            // Each delay gets its own one-shot component. The component removes itself from the
            // collection before the action runs.
            var animationTimer = new GameTimerComponent();
            animationTimer.DelayAction(duration, () =>
            {
                _timers.Remove(animationTimer);

                if (null != action)
                {
                    action();
                }
            });
            _timers.Add(animationTimer);
        }

        /// <summary>
        /// Delays the execution of an action for the specified time span.
        /// </summary>
        public Task DelayAsync(TimeSpan duration)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The task completes on the update loop. If Clear runs first, the task never
            // completes.
            Delay(duration, () => { tcs.SetResult(true); });
            return tcs.Task;
        }

        /// <summary>
        /// Clears all delayed actions from the timer
        /// </summary>
        public void Clear()
        {
            // Pending actions are dropped without running, and tasks from DelayAsync stay
            // incomplete.
            _timers.Clear();
        }

        public void Update(GameTime gameTime)
        {
            // Recorded before the components update, so actions that fire read this update's time.
            _totalGameTime = gameTime.TotalGameTime;
            _timers.Update(gameTime);
        }

        #endregion
    }

    /// <summary>
    /// One-shot timer. The delay is measured from the first Update after DelayAction, not from the
    /// call.
    /// </summary>
    internal sealed class GameTimerComponent : Component
    {
        private bool _isStarting;
        private bool _isRunning;
        private TimeSpan _completionTime;
        private Action _completionAction;

        internal GameTimerComponent()
        {
        }

        internal void DelayAction(TimeSpan duration, Action completionAction)
        {
            if (null == completionAction)
                throw new ArgumentNullException(nameof(completionAction));

            // Holds the relative duration until the first Update converts it to an absolute game
            // time.
            _completionTime = duration;
            _isStarting = true;
            _isRunning = true;
            _completionAction = completionAction;
        }

        #region Component Overrides

        public override void Update(GameTime gameTime)
        {
            if (_isStarting)
            {
                // For example, a 2 s delay whose first update sees a total time of 10 s fires on
                // the first update at 12 s or later. A zero or negative duration fires on that
                // first update.
                _completionTime += gameTime.TotalGameTime;
                _isStarting = false;
            }

            if (_isRunning && (gameTime.TotalGameTime >= _completionTime))
            {
                if (null != _completionAction)
                {
                    _completionAction();
                }

                // Cleared after the action runs, so the action fires only once.
                _isRunning = false;
            }
        }

        #endregion
    }
}
