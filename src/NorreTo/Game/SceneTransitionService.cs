using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Runs the scene transitions frame by frame and signals their completion.
    /// </summary>
    public sealed class SceneTransitionService
    {
        public static readonly SceneTransitionService Instance = new SceneTransitionService();

        private readonly List<KeyValuePair<SceneTransition, Action>> _transitions = new List<KeyValuePair<SceneTransition, Action>>();

        private SceneTransitionService()
        {
        }

        /// <summary>
        /// Starts the transition, cancelling any transition still running, and calls completed when it ends.
        /// </summary>
        internal void Start(SceneTransition transition, Action completed)
        {
            var running = _transitions.ToArray();
            _transitions.Clear();
            foreach (var pair in running)
            {
                pair.Key.Cancel();
                pair.Value();
            }

            transition.Start();
            if (transition.IsComplete)
                completed();
            else
                _transitions.Add(new KeyValuePair<SceneTransition, Action>(transition, completed));
        }

        public void Update(GameTime gameTime)
        {
            foreach (var pair in _transitions.ToArray())
            {
                pair.Key.UpdateInternal(gameTime);
                if (pair.Key.IsComplete && _transitions.Remove(pair))
                    pair.Value();
            }
        }
    }
}
