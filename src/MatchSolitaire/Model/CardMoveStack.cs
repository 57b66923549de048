/*
 * Keeps the move history in a growable array with a cursor, so undo and redo only move the cursor,
 * and pushing a new move throws away whatever could still be redone.
 */
using System;
using System.Collections.Generic;

namespace MatchSolitaire.Model
{
	public sealed class CardMoveStack : IEnumerable<CardMove>
	{
		const int DefaultCapacity = 256;

		private CardMove[] _moves;
		private int _nextIndex; // index for the next redo (or index after the last undo performed)
		/// <summary>
		/// End of the recorded moves; the entries from _nextIndex up to here are the ones that can
		/// be redone.
		/// </summary>
		private int _count;

		public CardMoveStack()
		{
			_moves = Array.Empty<CardMove>();
			_nextIndex = 0;
			_count = 0;
		}

		/// <summary>
		/// Writes at the cursor and sets the count to the new cursor, so after undoing two of five
		/// moves a push leaves four moves and nothing to redo. The array starts at 256 entries and
		/// doubles whenever it is full.
		/// </summary>
		public void Push(CardMove move)
		{
			if (move == null)
			{
				throw new ArgumentNullException("move");
			}
			if (_nextIndex >= _moves.Length)
			{
				Array.Resize(ref _moves, _moves.Length == 0 ? DefaultCapacity : 2 * _moves.Length);
			}
			_moves[_nextIndex] = move;
			++_nextIndex;
			_count = _nextIndex;
		}

		public int Count { get { return _count; } }

		public bool CanUndo { get { return _nextIndex > 0; } }
		public int UndoCount { get { return _nextIndex; } }
		public CardMove Undo()
		{
			if (_nextIndex <= 0)
			{
				throw new InvalidOperationException();
			}
			--_nextIndex;
			return _moves[_nextIndex];
		}

		public bool CanRedo { get { return (_nextIndex < _count); } }
		public int RedoCount
		{
			get
			{
				return (_count - _nextIndex);
			}
			// Moves the cursor back from the end: with 5 moves, setting 2 puts the cursor at 3.
			set
			{
				_nextIndex = _count - value;
			}
		}
		public CardMove PeekRedo()
		{
			if (_nextIndex >= _count)
			{
				throw new InvalidOperationException();
			}
			return _moves[_nextIndex];
		}
		public CardMove Redo()
		{
			if (_nextIndex >= _count)
			{
				throw new InvalidOperationException();
			}
			var move = _moves[_nextIndex];
			++_nextIndex;
			return move;
		}

		/// <summary>
		/// Resets the counters only; old entries stay in the array until they are overwritten.
		/// </summary>
		internal void Clear()
		{
			_nextIndex = 0;
			_count = 0;
		}

		IEnumerator<CardMove> IEnumerable<CardMove>.GetEnumerator()
		{
			return new Enumerator(this);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new Enumerator(this);
		}

		/// <summary>
		/// Walks every recorded move from the first, including moves that were undone and can still
		/// be redone, and reads the stack's live fields as it goes.
		/// </summary>
		public struct Enumerator : IEnumerator<CardMove>
		{
			private CardMoveStack _stack;
			private int _currentIndex;

			internal Enumerator(CardMoveStack stack)
			{
				_stack = stack;
				_currentIndex = -1;
			}

			public CardMove Current
			{
				get
				{
					if (_currentIndex < 0 || _currentIndex >= _stack._count)
					{
						throw new InvalidOperationException();
					}
					return _stack._moves[_currentIndex];
				}
			}

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}

			public void Dispose()
			{
				Reset();
			}

			public bool MoveNext()
			{
				++_currentIndex;
				return (_currentIndex < _stack._count);
			}

			public void Reset()
			{
				_currentIndex = -1;
			}
		}
	}
}
