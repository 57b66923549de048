/*
 * Keeps the ordered list of active scenes and the set of scenes this collection has loaded. Add
 * loads a scene on first use and lays it out. Remove unloads the scene unless it is marked
 * IsCached, and Clear unloads everything still loaded. Each change replaces the active list with a
 * copy rather than editing it in place. An enumeration already in progress therefore keeps walking
 * the old list without throwing, even if a scene is added or removed during the loop.
 */
using NorreTo.Game;
using System;
using System.Collections;
using System.Collections.Generic;

namespace NorreTo.Game
{
	using NorreTo.Game;

	/// <summary>
	/// Represents the collection of scenes owned by the game. This collection is exposed to allow
	/// enumeration over all scenes that are currently loaded and updated.
	/// </summary>
	public sealed class SceneCollection : IEnumerable<Scene>
    {
        private List<Scene> _activeScenes;
        /// <summary>
        /// Tracks what needs unloading. A cached scene stays here after Remove, so Clear still
        /// unloads it.
        /// </summary>
        private HashSet<Scene> _loadedScenes;

        internal SceneCollection()
        {
            _activeScenes = new List<Scene>();
            _loadedScenes = new HashSet<Scene>();
        }

        internal bool Add(Scene scene)
        {
            if (_activeScenes.Contains(scene))
                return false;

            // A cached scene that is added again is already loaded, so it skips Load and goes
            // straight to layout.
            if (!scene.IsLoaded)
            {
                scene.Load();
                scene.ChildControlContainer.Load();
                _loadedScenes.Add(scene);
            }
            // Layout runs on every successful Add, including re-adds of cached scenes.
            scene.UpdateLayout();

            List<Scene> snapshot = new List<Scene>(_activeScenes);
            snapshot.Add(scene);
            _activeScenes = snapshot;

            return true;
        }

        internal bool Remove(Scene scene)
        {
            if (!_activeScenes.Contains(scene))
                return false;

            List<Scene> snapshot = new List<Scene>(_activeScenes);
            snapshot.Remove(scene);
            _activeScenes = snapshot;

            // Cached scenes keep their resources, so a later Add doesn't reload them.
            if (!scene.IsCached)
            {
                scene.Unload();
                scene.ChildControlContainer.Unload();
                _loadedScenes.Remove(scene);
            }

            return true;
        }

        internal void Clear()
        {
            foreach (var scene in _loadedScenes)
            {
                scene.Unload();
                scene.ChildControlContainer.Unload();
            }
            _loadedScenes.Clear();

            _activeScenes = new List<Scene>();
        }

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
        public IEnumerator<Scene> GetEnumerator()
        {
			return _activeScenes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
			return _activeScenes.GetEnumerator();
        }
    }
}
