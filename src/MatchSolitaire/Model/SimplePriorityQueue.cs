using System.Collections.Generic;

namespace MatchSolitaire.Model
{
	/// <summary>
	/// Provides a simple priority queue which stores items according to a whole number
	/// priority.
	/// </summary>
	/// <typeparam name="T">The type of items stored by the priority queue.</typeparam>
	/// <remarks>This priority queue works best when the priorities are small whole numbers.
	/// This queue is usable as a max heap when the priorities are non-negative. Dequeue()
	/// does not search below priority zero.</remarks>
	public class SimplePriorityQueue<T>
	{
		/// <summary>
		/// One FIFO queue per priority, so items of equal priority come out in insertion order.
		/// </summary>
		Dictionary<int, Queue<T>> _queues;
		/// <summary>
		/// Upper bound on the highest non-empty priority. Dequeue walks down from here, never below
		/// zero.
		/// </summary>
		int _topPriority;
		int _count;

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public SimplePriorityQueue()
		{
			_queues = new Dictionary<int, Queue<T>>();
			_topPriority = 0;
		}

		/// <summary>
		/// Returns the number of items in the priority queue.
		/// </summary>
		public int Count
		{
			get { return _count; }
		}

		/// <summary>
		/// This is for unit testing only.
		/// </summary>
		internal int QueueCount
		{
			get { return _queues.Count; }
		}

		/// <summary>
		/// Clears the priority queue of items.
		/// </summary>
		public void Clear()
		{
			// Emptied queues stay in the dictionary, so QueueCount does not change.
			foreach (var pair in _queues)
			{
				pair.Value.Clear();
			}
			_count = 0;
			_topPriority = 0;
		}

		/// <summary>
		/// Clears the priority queue of items with priorities that are greater than the
		/// maximum specified priority.
		/// </summary>
		public void Truncate(int maxPriority)
		{
			// Starting at zero keeps the bound from going negative. Kept keys may hold emptied
			// queues, which Dequeue skips.
			int topPriority = 0;
			foreach(var pair in _queues)
			{
				if(pair.Key > maxPriority)
				{
					_count -= pair.Value.Count;
					pair.Value.Clear();
				}
				else if(pair.Key > topPriority)
				{
					topPriority = pair.Key;
				}
			}
			_topPriority = topPriority;
		}

		/// <summary>
		/// Enqueues the specified item with the specified priority.
		/// </summary>
		/// <param name="item">The item to add to the priority queue.</param>
		/// <param name="priority">The priority with which to add the specified item.</param>
		public void Enqueue(T item, int priority)
		{
			Queue<T> queue;
			if(!_queues.TryGetValue(priority, out queue))
			{
				queue = new Queue<T>();
				_queues[priority] = queue;
			}
			queue.Enqueue(item);
			_count++;
			if (priority > _topPriority)
			{
				_topPriority = priority;
			}
		}

		/// <summary>
		/// Dequeues the next item in the priority queue with the highest priority
		/// that's currently in the priority queue.
		/// </summary>
		/// <returns>The item in the priority queue with the highest priority.</returns>
		public T Dequeue()
		{
			Queue<T> queue = null;
			_queues.TryGetValue(_topPriority, out queue);

			// Filter out empty queues from the top down until the queue is no
			// longer empty.
			while ((queue == null) || (queue.Count == 0))
			{
				// Callers must check Count first: on an empty queue, or one holding only negative
				// priorities, the final Dequeue throws.
				if (_topPriority <= 0)
					break;

				_topPriority--;
				_queues.TryGetValue(_topPriority, out queue);
			}
			_count--;
			return queue.Dequeue();
		}
	}
}
