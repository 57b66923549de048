/*
 * Base class for moving between two scenes. Initialize stores the incoming and outgoing scenes,
 * the mode and the window bounds. Subclasses implement Start, Stop and Update, and are expected to
 * call OnStart and OnComplete. OnComplete hides and disables the outgoing scene, removes it from
 * the game's scenes when navigating back, and shows and enables the incoming scene. Cancel stops
 * early but only hides the outgoing scene.
 */
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// SceneTransition defines the base class for transitions when navigating from one <see cref="Scene"/> to another.
    /// </summary>
	public abstract class SceneTransition
	{
        private Scene _sceneIn;
        private Scene _sceneOut;
        private SceneTransitionMode _transitionMode;
        private Rectangle _windowBounds;
        private bool _isComplete;

        public abstract void Start();
        public abstract void Stop();
        protected abstract void Update(GameTime gameTime);

		protected SceneTransition()
		{}

        /// <summary>
        /// Either scene may be null; OnStart, OnComplete and Cancel check for null before using
        /// them.
        /// </summary>
        internal void Initialize(Scene sceneIn, Scene sceneOut, SceneTransitionMode transitionMode, Rectangle windowBounds)
		{
            _sceneIn = sceneIn;
            _sceneOut = sceneOut;
            _transitionMode = transitionMode;
            _windowBounds = windowBounds;
		}

		protected Scene SceneIn
		{
			get { return _sceneIn; }
		}

		protected Scene SceneOut
		{
			get { return _sceneOut; }
		}

		protected SceneTransitionMode TransitionMode
		{
			get { return _transitionMode; }
		}

		protected Rectangle WindowBounds
		{
			get { return _windowBounds; }
        }

        public bool IsComplete
        {
            get { return _isComplete; }
        }

        /// <summary>
        /// Stops the transition immediately and marks it complete. Unlike OnComplete, it neither
        /// enables the incoming scene nor removes the outgoing one.
        /// </summary>
        internal void Cancel()
        {
            Stop();

            if (_sceneOut != null)
            {
                _sceneOut.Visible = false;
                _sceneOut.Enabled = false;
            }

            _isComplete = true;
        }

        internal void UpdateInternal(GameTime gameTime)
        {
            Update(gameTime);
        }

        protected virtual void OnStart()
        {
            if (SceneIn != null)
                _sceneIn.Visible = true;
            _isComplete = false;
        }

		protected virtual void OnComplete()
		{
            if (_sceneOut != null)
            {
                _sceneOut.Visible = false;
                _sceneOut.Enabled = false;

                // On back navigation the outgoing scene leaves the active collection, which
                // unloads it unless it is cached.
                if (_transitionMode == SceneTransitionMode.Back)
                {
                    _sceneOut.Game.Scenes.Remove(_sceneOut);
                }
            }

            if (_sceneIn != null)
            {
                _sceneIn.Visible = true;
                _sceneIn.Enabled = true;
            }

			_isComplete = true;
		}
    }
}
