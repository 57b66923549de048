using System;

namespace NorreTo.Game
{
    /// <summary>
    /// End defaults fire_on_complete to true, so callers that omit it get the completion behaviour.
    /// </summary>
    internal interface IStoryboard
    {
        /// <summary>
        /// Gets whether the storyboard is currently running.
        /// </summary>
        bool CurrentlyRunning { get; }

        /// <summary>
        /// Updates the storyboard.
        /// </summary>
        void Update();

        /// <summary>
        /// Called by the StoryboardManager to begin running the storyboard.
        /// </summary>
        /// <param name="delay">Delay before the storyboard starts.</param>
        void Begin(TimeSpan delay);

        /// <summary>
        /// Called by the StoryboardManager to request that the storyboard stop running.
        /// </summary>
        void End(bool fire_on_complete = true);

        /// <summary>
        /// Gets or sets whether the storyboard is currently allocated.
        /// </summary>
        bool CurrentlyAllocated { get; set; }
        string Name { get; }
    }
}
