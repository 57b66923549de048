/*
 * First-in, first-out queue that drains its items into lists. ToList() fills a list taken from a
 * MemoryPool, which the caller gives back through ReturnList, while ToList(List) appends into a
 * list the caller owns.
 */
using System;
using System.Collections.Generic;

namespace NorreTo.Game
{
    /// <summary>
    /// Implements a simple queue that uses instance pooling (via MemoryPool)
    /// to avoid runtime heap allocations during ToList() conversion.
    /// </summary>
    /// <typeparam name="T">Queued type. Must implement the ICollect interface.</typeparam>
    public class ReusableQueue<T> where T : ICollect
    {
        private Queue<T> internalQueue;

        private MemoryPool<List<T>> listPool;

        public ReusableQueue()
        {
            internalQueue = new Queue<T>();

            listPool = new MemoryPool<List<T>>(
                delegate ()
                {
                    List<T> result = new List<T>();
                    return result;
                }
            );
        }

        public void Add(T t)
        {
            this.internalQueue.Enqueue(t);
        }

        public List<T> ToList()
        {
            List<T> result = listPool.Allocate();
            // Cleared because a returned list still holds its old items; ReturnList does not clear
            // it.
            result.Clear();

            // Items come out in Add order and leave the queue empty.
            while (internalQueue.Count > 0)
            {
                result.Add(internalQueue.Dequeue());
            }

            return result;
        }

        public void ToList(List<T> result)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            // Appends after whatever result already holds, without clearing it.
            while (internalQueue.Count > 0)
            {
                result.Add(internalQueue.Dequeue());
            }
        }

        public void ReturnList(List<T> resultList)
        {
            // Returning a list that is still in the pool throws from MemoryPool.Free.
            listPool.Free(resultList);
        }
    }
}
