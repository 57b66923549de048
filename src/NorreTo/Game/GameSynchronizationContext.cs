/*
 * Lets any thread post callbacks into a thread-safe blocking collection and runs them only when
 * the game's Update calls ExecutePendingContinuations on the game thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace NorreTo.Game
{
    /// <summary>
    /// Provides a synchronization context that runs all continuations on the game thread solely from the game Update method.
    /// </summary>
    public sealed class GameSynchronizationContext : SynchronizationContext
    {
        private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> _queue;
        
        internal GameSynchronizationContext()
        {
            _queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();
        }
        
        public override void Post(SendOrPostCallback callback, object state)
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));

            _queue.Add(new KeyValuePair<SendOrPostCallback, object>(callback, state));
        }
        
        public override void Send(SendOrPostCallback callback, object state)
        {
            // Send always throws, so code needing synchronous dispatch through this context fails
            // rather than blocking its caller.
            throw new NotSupportedException("Synchronous send is not supported.");
        }

        public void ExecutePendingContinuations()
        {
            // Loops until the queue is empty, so callbacks posted during the drain also run in
            // this call; a throwing callback stops the drain and leaves the rest queued.
            while (_queue.TryTake(out var item))
            {
                item.Key(item.Value);
            }
        }
    }
}
