using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    /// <summary>
    /// A label that counts down to the next occurrence of a timed event and that displays a timestamp
    /// if the event is not due until some other day, for example: "Saturday 2:05 PM".
    /// </summary>
    internal sealed class CountdownLabel : Label
    {
        internal CountdownLabel() : base()
        {
            // MaxValue means no refresh until an event time is set.
            _nextCountdownUpdate = TimeSpan.MaxValue;
        }
        
        /// <summary>
        /// Gets or sets the UTC time of the timed event.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is not expressed as UTC time.</exception>
        internal DateTime UtcEventTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                // default(DateTime) is accepted whatever its Kind, so the event time can be
                // cleared.
                if (value != default(DateTime) && value.Kind != DateTimeKind.Utc)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                
                if (value != _endTime)
                {
                    _endTime = value;
                    // Clears the old text and forces a refresh on the next Update.
                    Text = null;
                    _nextCountdownUpdate = TimeSpan.MinValue;
                }
            }
        }
        
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            
            // Refreshes only after the shared tick passes, so all labels change together once per
            // second; after the event time the label blanks and stops until a new time is set.
            if (gameTime.TotalGameTime > _nextCountdownUpdate)
            {
                var utcNow = DateTime.UtcNow;
                if (UtcEventTime > utcNow)
                {
                    Text = FormatCountdown(utcNow, UtcEventTime);
                    _nextCountdownUpdate = CountdownSynchronizer.Default.NextUpdateGameTime;
                }
                else
                {
                    Text = null;
                    _nextCountdownUpdate = TimeSpan.MaxValue;
                }
            }
        }
        
        internal static string FormatCountdown(DateTime utcNow, DateTime utcEndTime)
        {
            string countdown;
            var localEndTime = utcEndTime.ToLocalTime();
            // Compared in local time: another local date shows weekday and short time, e.g.
            // "SATURDAY 2:05 PM"; the same date shows time remaining.
            if (utcNow.ToLocalTime().Date != localEndTime.Date)
            {
                countdown = LocalizableString.ToUpper(
                    string.Format(
                        LocalizableString.CurrentCulture,
                        "{0:dddd} {0:t}",
                        localEndTime));
            }
            else
            {
                countdown = LocalizableString.FormatTimeRemaining(utcEndTime - utcNow);
            }
            return countdown;
        }

        private DateTime _endTime = DateTime.MinValue;
        private TimeSpan _nextCountdownUpdate = TimeSpan.MinValue;
    }
}
