using System;
using System.Collections.Generic;

namespace NorreTo.Game
{
    /// <summary>
    /// Navigates between the scenes of the game and keeps the back stack.
    /// </summary>
    public sealed class NavigationService
    {
        private readonly GameBase _game;
        private readonly List<Scene> _backStack = new List<Scene>();

        internal NavigationService(GameBase game)
        {
            _game = game;
        }

        /// <summary>
        /// Gets the scene navigated to last.
        /// </summary>
        public Scene CurrentScene
        {
            get { return _backStack.Count > 0 ? _backStack[_backStack.Count - 1] : null; }
        }

        public bool CanNavigateBack
        {
            get { return _backStack.Count > 1; }
        }

        /// <summary>
        /// Navigates to the specified scene with the specified transition, or the scene's own transition when null.
        /// </summary>
        public void NavigateTo(Scene scene, SceneTransition transition = null)
        {
            if (scene == null)
                throw new ArgumentNullException(nameof(scene));

            var current = CurrentScene;
            var e = new NavigationEventArgs(NavigationMode.Forward);
            if (current != null && !current.OnNavigatingFrom(e))
                return;

            scene.OnNavigatingTo(e);
            _game.Scenes.Add(scene);
            if (transition != null)
                scene.Transition = transition;
            _backStack.Add(scene);

            StartTransition(scene.Transition, scene, current, SceneTransitionMode.Forward, e);
        }

        /// <summary>
        /// Navigates back to the previous scene. Returns false when there is none.
        /// </summary>
        public bool NavigateBack()
        {
            if (!CanNavigateBack)
                return false;

            var current = CurrentScene;
            var e = new NavigationEventArgs(NavigationMode.Back);
            if (!current.OnNavigatingFrom(e))
                return true;

            _backStack.RemoveAt(_backStack.Count - 1);
            var previous = CurrentScene;
            previous.OnNavigatingTo(e);

            StartTransition(current.Transition, previous, current, SceneTransitionMode.Back, e);
            return true;
        }

        private void StartTransition(SceneTransition transition, Scene sceneIn, Scene sceneOut, SceneTransitionMode mode, NavigationEventArgs e)
        {
            transition.Initialize(sceneIn, sceneOut, mode, _game.WindowBounds);
            SceneTransitionService.Instance.Start(transition, () =>
            {
                if (mode == SceneTransitionMode.Back && !_backStack.Contains(sceneOut))
                    _game.Scenes.Remove(sceneOut);
            });
            sceneOut?.OnNavigatedFromInternal(e);
            sceneIn.OnNavigatedToInternal(e);
        }

        /// <summary>
        /// Navigates again to the root scene after the game has cleared its scenes.
        /// </summary>
        public void Restart()
        {
            if (_backStack.Count == 0)
                return;

            var root = _backStack[0];
            _backStack.Clear();
            NavigateTo(root);
        }

        /// <summary>
        /// Resumes the current scene when the game is reactivated.
        /// </summary>
        public void Resume()
        {
            CurrentScene?.OnResume();
        }
    }
}
