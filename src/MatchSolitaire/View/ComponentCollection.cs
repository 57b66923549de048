/*
 * Keeps a list of components that can be changed under a lock and updates them all from one loop.
 * Add, Remove and Clear change the list and mark it dirty. Update then copies the list into an
 * array snapshot and iterates that copy. Changes made during an update, including by the
 * components themselves, take effect on the next Update and never disturb the loop that is
 * running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    /// <summary>
    /// A component
    /// </summary>
    public abstract class Component
    {
        protected Component()
        {
        }

        public abstract void Update(GameTime gameTime);
    }

    /// <summary>
    /// A collection of components
    /// </summary>
    public sealed class ComponentCollection
    {
        List<Component> _components;
        /// <summary>
        /// This is the array Update iterates. It is only replaced, never changed in place, so an
        /// iteration already running keeps its own copy.
        /// </summary>
        IEnumerable<Component> _snapshot;
        bool _isDirty;
        readonly object _syncObject = new object();

        /// <summary>
        /// Creates a new instance of ComponentCollection
        /// </summary>
        public ComponentCollection(int capacity = 0)
        {
            if (capacity == 0)
                _components = new List<Component>();
            else
                _components = new List<Component>(capacity);

            // Starts as an empty array, so Update on a new collection iterates nothing.
            _snapshot = new Component[] { };
        }

        /// <summary>
        /// Add a component
        /// </summary>
        public void Add(Component component)
        {
            if (component == null)
                throw new ArgumentNullException(nameof(component));

            lock(_syncObject)
            {
                _components.Add(component);
                _isDirty = true;
            }
        }

        /// <summary>
        /// Remove a component
        /// </summary>
        public bool Remove(Component component)
        {
            bool removed;
            lock(_syncObject)
            {
                removed = _components.Remove(component);
                // Only a removal that succeeds marks the list dirty, so removing a component that
                // is absent forces no new copy.
                if (removed) _isDirty = true;
            }
            return removed;
        }

        /// <summary>
        /// Remove all components
        /// </summary>
        public void Clear()
        {
            lock(_syncObject)
            {
                _components.Clear();
                _isDirty = true;
            }
        }

        /// <summary>
        /// Checks the flag twice. The unlocked test skips the lock when nothing changed, and the
        /// test inside the lock avoids a second copy when another caller has already taken the
        /// snapshot.
        /// </summary>
        void Snapshot()
        {
            if(_isDirty)
            {
                lock(_syncObject)
                {
                    if (_isDirty)
                    {
                        _snapshot = _components.ToArray();
                        _isDirty = false;
                    }
                }
            }
        }

        /// <summary>
        /// Update all components
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (_isDirty)
            {
                Snapshot();
            }

            foreach(var component in _snapshot)
            {
                component.Update(gameTime);
            }
        }
    }
}
