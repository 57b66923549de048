/*
 * Keeps a stack of reusable objects that are created up front and hands them out
 * most-recently-freed first. Each object is flagged while it is out, so a second Free of the same
 * object throws instead of pushing it twice. When the stack is empty, Allocate creates a new
 * object only if reallocation was allowed.
 */
using System;
using System.Collections.Generic;

namespace NorreTo.Game
{
    /// <summary>
    /// Object pool that marks the objects it hands out, so that only those are taken back.
    /// </summary>
    internal sealed class TrackingObjectPool<T> where T : class, ITrackingPoolable<T>, new()
    {
        private readonly Stack<T> _objectsPool;
        private readonly bool _allowReallocation;

        /// <summary>
        /// All initialCount objects are built at once; a negative count makes the Stack constructor
        /// throw.
        /// </summary>
        public TrackingObjectPool(int initialCount, bool allow_reallocation)
        {
            _objectsPool = new Stack<T>(initialCount);
            _allowReallocation = allow_reallocation;
            for (int i = 0; i < initialCount; ++i)
            {
                _objectsPool.Push(new T());
            }
        }

        public T Allocate()
        {
            T obj;
            if (_objectsPool.Count > 0)
                obj = _objectsPool.Pop();
            else if (_allowReallocation)
                obj = new T();
            else
                throw new InvalidOperationException("The pool is empty.");

            obj.IsAllocatedFromPool = true;
            return obj;
        }

        public void Free(T obj)
        {
            if (!obj.IsAllocatedFromPool)
                throw new InvalidOperationException("Object was already freed.");

            obj.IsAllocatedFromPool = false;
            _objectsPool.Push(obj);
        }
    }
}
