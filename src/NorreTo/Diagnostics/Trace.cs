using System;
using System.Diagnostics;
using NS_TextStream = System.IO.StreamWriter;
using System.IO.IsolatedStorage;
using System.IO;
using System.Text;

namespace NorreTo.Diagnostics
{
	/// <summary>
	/// Defines an in-memory logging mechanism for applications.
	///
	/// Trace entries are kept in a fixed-size circular buffer; the oldest
	/// entries are discarded when the buffer is full.
	/// </summary>
	public static class Trace
	{
		#region Static Members

		/// <summary>
		/// Holds at most 499 entries, not 500: one slot always stays empty so that head equal to
		/// tail can only mean an empty log.
		/// </summary>
		private static readonly TraceLog _TraceLog = new TraceLog(500);
		/// <summary>
		/// TraceLog does no locking of its own, so every access to _TraceLog must hold this lock.
		/// </summary>
		private static readonly object _SyncObject = new object();

		#endregion

		#region Methods

		/// <summary>
		/// Writes a trace entry with the specified ID.
		/// </summary>
		/// <param name="tag">The ID to associated with the trace entry.</param>
		public static void Write(UInt32 tag)
		{
			WriteInternal(tag, null, null, Array.Empty<object>());
		}

		/// <summary>
		/// Writes a trace entry with the specified ID, associated with a system Exception.
		/// </summary>
		/// <param name="tag">The ID to associataed with the trace entry.</param>
		/// <param name="e">The Exception to associated with the trace entry.</param>
		public static void Write(UInt32 tag, Exception e)
		{
			WriteInternal(tag, e, null, Array.Empty<object>());
		}

		/// <summary>
		/// Writes a trace entry with the specfied ID, message, and associated Exception.
		/// </summary>
		/// <param name="tag">The ID to associated with the trace entry.</param>
		/// <param name="e">The Exception to associated with the trace entry.</param>
		/// <param name="message">The message to associated with the trace entry.</param>
		public static void Write(UInt32 tag, Exception e, String message)
		{
			// A null argument array makes the entry append the message as is, so braces in the
			// text are never parsed as format items.
			WriteInternal(tag, e, message, (object[])null);
		}

		/// <summary>
		/// Writes a trace entry with the specified ID and message, formatted using
		/// standard string formatting rules.
		/// </summary>
		/// <param name="tag">The ID to associated with the trace entry.</param>
		/// <param name="formatString">The message template associated with the trace entry.</param>
		/// <param name="args">The variable value arguments to include in the trace entry.</param>
		public static void Write(UInt32 tag, String formatString, params object[] args)
		{
			WriteInternal(tag, null, formatString, args);
		}

		/// <summary>
		/// Writes a trace entry with the specifed ID, associated exception, and message,
		/// formatted using standard string formatting rules.
		/// </summary>
		/// <param name="tag">The ID to associated with the trace entry.</param>
		/// <param name="exception">The Exception to associated with the trace entry.</param>
		/// <param name="formatString">The message template associated with the trace entry.</param>
		/// <param name="args">The variable value arguments to include in the trace entry.</param>
		public static void Write(UInt32 tag, Exception exception, string formatString, params object[] args)
		{
			WriteInternal(tag, exception, formatString, args);
		}

		/// <summary>
		/// Writes if the specified condition is meet.
		/// </summary>
		/// <param name="tag">The ID to associated with the trace entry.</param>
		/// <param name="condition">If true, the specified entry will be written; otherwise, it is not.</param>
		public static void WriteIf(UInt32 tag, Boolean condition)
		{
			if (condition)
			{
				WriteInternal(tag, null, null, Array.Empty<object>());
			}
		}

		private static void WriteInternal(UInt32 tag, Exception exception, String formatString, params object[] args)
		{
			// Tracing must never throw into the caller; if anything fails here the entry is simply
			// dropped.
			try
			{
				// Captured at write time, because the entry is formatted later on whatever thread
				// reads the log.
				int thread = Environment.CurrentManagedThreadId;

				// Built outside the lock, and formatting waits until the log is read, so the lock
				// only covers storing one slot.
				TraceEntry entry = new TraceEntry(thread, tag, exception, formatString, args);

				lock (_SyncObject)
				{
					_TraceLog.Add(entry);
				}
			}
			catch
			{
				/* We can't do anything about an error here. */
			}
		}

		/// <summary>
		/// Writes a trace entry with the specified ID and message,
		/// formatted using standard string formatting rules, only for debug builds.
		/// </summary>
		/// <param name="tag">The ID to associated with the trace entry.</param>
		/// <param name="formatString">The message template associated with the trace entry.</param>
		/// <param name="args">The message arguments to include in the trace entry.</param>
		[Conditional("DEBUG")]
		public static void DebugWrite(UInt32 tag, string formatString, params object[] args)
		{
			Trace.Write(tag, formatString, args);
		}

		/// <summary>
		/// Gets a text representation of the specified exception with log messages.
		/// </summary>
		/// <param name="e">The specified Exception.</param>
		/// <returns>
		/// A text representation of the specified exception with the log messages.
		/// </returns>
		public static string GetExceptionTrace(Exception e)
		{
			StringBuilder text = new StringBuilder();

			try
			{
				if (e != null)
				{
					text.AppendLine(e.ToString());
				}

				TraceEntry[] entries;

				lock (_SyncObject)
				{
					// Copy under the lock and format outside it, so writers are not held up while
					// strings are built. ToArray returns null when the log is empty.
					entries = _TraceLog.ToArray();
				}

				if (entries != null)
				{
					// Walks backwards so the newest entry is listed first.
					for (int i = entries.Length - 1; i >= 0; --i)
					{
						text.AppendLine(entries[i].ToString());
					}
				}
			}
			catch
			{
				/* Well, we don't want to report an error in case of an error */
			}

			return text.ToString();
		}

		/// <summary>
		/// Gets a text representation of the specified exception (without the stack trace).
		/// </summary>
		/// <param name="e">The specified Exception.</param>
		/// <returns>
		/// A text representation of the specified exception (without the stack trace).
		/// </returns>
		public static string GetExceptionMessage(Exception e)
		{
			StringBuilder text = new StringBuilder();
			int i = 0;
			// Stops after 10 messages however deep the inner exception chain goes.
			while (e != null && i < 10)
			{
				if (i > 0)
				{
					text.Append(" --> ");
				}

				text.Append(e.Message);

				e = e.InnerException;
				i++;
			}

			return text.ToString();
		}

		/// <summary>
		/// Gets the trace log.
		/// </summary>
		/// <returns>
		/// A text representation of the trace log.
		/// </returns>
		public static String GetTraceLog()
		{
			StringBuilder text = new StringBuilder();

			try
			{
				TraceEntry[] entries;

				lock (_SyncObject)
				{
					entries = _TraceLog.ToArray();
				}

				if (entries != null)
				{
					for (int i = entries.Length - 1; i >= 0; --i)
					{
						text.AppendLine(entries[i].ToString());
					}
				}
			}
			catch
			{
				/* Well, we don't want to report an error in case of an error */
			}

			return text.ToString();
		}

		#endregion

		#region Internal Type Definitions

		private struct TraceEntry
		{
			private int _threadId;
			private UInt32 _tag;
			private DateTime _timestamp;
			private String _format;
			private object[] _parameters;
			private Exception _exception;

			public TraceEntry(int threadId, UInt32 tag, Exception exception, String format, object[] parameters)
			{
				_threadId = threadId;
				_tag = tag;
				_timestamp = DateTime.UtcNow;
				_exception = exception;
				_format = format;
				_parameters = parameters;
			}
			public override String ToString()
			{
				StringBuilder sb = new StringBuilder();

				// Round-trip format; the timestamp is UTC.
				sb.Append(_timestamp.ToString("O"));

				sb.Append("\t0x");
				// The thread ID gets a 0x prefix, the tag is bare hex.
				sb.Append(_threadId.ToString("x"));

				sb.Append('\t');
				sb.Append(_tag.ToString("x"));

				sb.Append('\t');
				if (_format != null)
				{
					if (_parameters != null)
					{
						// Formatting uses the invariant culture, so numbers and dates read the
						// same on every device.
						sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, _format, _parameters);
					}
					else
					{
						sb.Append(_format);
					}
				}

				if (_exception != null)
				{
					String exceptionMessage = Trace.GetExceptionMessage(_exception);
					sb.Append('\t');
					sb.Append(exceptionMessage);
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Fixed-size ring buffer. _head is the oldest entry, _tail is the next slot to write.
		/// </summary>
		private sealed class TraceLog
		{
			private TraceEntry[] _list;
			private int _head;
			private int _tail;

			public TraceLog(int length)
			{
				_list = new TraceEntry[length];
				_head = _tail = 0;
			}

			public void Add(TraceEntry tag)
			{
				_list[_tail] = tag;
				_tail++;

				if (_tail >= _list.Length)
				{
					_tail = 0;
				}

				// The write caught up with the oldest entry, so advance head and drop that entry.
				if (_tail == _head)
				{
					_head++;
				}

				if (_head >= _list.Length)
				{
					_head = 0;
				}
			}

			/// <summary>
			/// Returns null, not an empty array, when head equals tail.
			/// </summary>
			internal TraceEntry[] ToArray()
			{
				TraceEntry[] array = null;

				if (_tail > _head)
				{
					array = new TraceEntry[_tail - _head];
					Array.Copy(_list, _head, array, 0, array.Length);
				}
				else if (_tail < _head)
				{
					// Wrapped case. For example, with length 500, head 3 and tail 2 it copies 497
					// entries from slots 3..499, then 2 from slots 0..1.
					array = new TraceEntry[_list.Length - _head + _tail];
					int initial = _list.Length - _head;
					Array.Copy(_list, _head, array, 0, initial);
					Array.Copy(_list, 0, array, initial, _tail);
				}

				return array;
			}
		}

		#endregion
	}
}
