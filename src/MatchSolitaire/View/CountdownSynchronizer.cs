using System;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Aligns the update cycle of countdown labels to once per second of game time.
    /// </summary>
    internal sealed class CountdownSynchronizer
    {
        internal static readonly CountdownSynchronizer Default = new CountdownSynchronizer();
        
        internal TimeSpan NextUpdateGameTime;

        internal CountdownSynchronizer()
        {
            NextUpdateGameTime = TimeSpan.Zero;
        }
        
        /// <summary>
        /// Called once per frame; once reached, the tick moves one second past the current game
        /// time, e.g. reached at 10.02 s gives 11.02 s.
        /// </summary>
        internal void Update(GameTime gameTime)
        {
            if (gameTime.TotalGameTime >= NextUpdateGameTime)
            {
                NextUpdateGameTime = gameTime.TotalGameTime.Add(TimeSpan.FromSeconds(1));
            }
        }
    }
}
