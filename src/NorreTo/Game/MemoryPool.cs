/*
 * Object pool that reuses freed objects from a stack and calls the factory only when the stack is
 * empty. Allocate and Free lock on the stack, and counters track objects created and objects
 * handed out.
 */
using System.Collections.Generic;

namespace NorreTo.Game
{
    public class MemoryPool<T> : IObjectPool<T> where T : class
    {
        private Factory _factory;

        private Stack<T> _objectsPool;

        /// <summary>
        /// The allocated count rises with each Allocate and falls with each Free; the total count
        /// only rises, once per factory call.
        /// </summary>
        private int _allocatedCount = 0;
        private int _totalCount = 0;

        public delegate T Factory();

        public MemoryPool(Factory factory)
        {
            _factory = factory;
            _objectsPool = new Stack<T>();
        }

        /// <summary>
        /// For example, two allocations on an empty pool give TotalCount 2 and AllocatedCount 2.
        /// Freeing one gives FreeCount 1 and AllocatedCount 1, and the next allocation pops it,
        /// leaving TotalCount at 2.
        /// </summary>
        public T Allocate()
        {
            T result = null;
            // Only the pop and its count update happen under the lock; a new item is made after
            // the lock is released.
            lock (_objectsPool)
            {
                if (_objectsPool.Count > 0)
                {
                    result = _objectsPool.Pop();
                    ++_allocatedCount;
                }
            }

            if (result == null)
            {
                result = AllocateNewItem();
            }

            return result;
        }

        public void Free(T obj)
        {
            lock (_objectsPool)
            {
                // Contains scans the free stack, so the cost of Free grows with the free count,
                // and an object already in the stack is rejected.
                if (_objectsPool.Contains(obj))
                {
                    throw new System.InvalidOperationException("Object was already freed.");
                }

                _objectsPool.Push(obj);
                --_allocatedCount;
            }
        }

        public int FreeCount
        {
            get
            {
                lock (_objectsPool)
                {
                    return _objectsPool.Count;
                }
            }
        }

        public int AllocatedCount
        {
            get
            {
                return _allocatedCount;
            }
        }

        public int TotalCount
        {
            get
            {
                return _totalCount;
            }
        }

        private T AllocateNewItem()
        {
            T obj;

            obj = _factory();
            ++_totalCount;
            ++_allocatedCount;

            return obj;
        }
    }
}
