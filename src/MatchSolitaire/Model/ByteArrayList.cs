using System;
using NorreTo.Serialization;

namespace MatchSolitaire.Model
{
	/// <summary>
	/// Represents an immutable sorted list of byte arrays.
	/// </summary>
	public sealed class ByteArrayList
	{
		private static class MemberKeys
		{
			public const int ByteArrayLength = 1;

			public const int ListBytes = 2;
		}

		/// <summary>
		/// Elements are stored back to back in _listBytes. Element i starts at byte i *
		/// _byteArrayLength.
		/// </summary>
		private int _byteArrayLength;
		private byte[] _listBytes;
		private int _byteArrayCount;

		/// <summary>
		/// Initializes a new instance of the <see cref="ByteArrayList"/> class.
		/// </summary>
		/// <param name="byteArrayLength">The length of each byte array, in bytes.</param>
		/// <param name="listBytes">The list of byte arrays.</param>
		public ByteArrayList(int byteArrayLength, byte[] listBytes)
		{
			if (listBytes == null)
				throw new ArgumentNullException("listBytes");
			// byteArrayLength must be greater than zero. Example: 12 bytes with length 4 give 3
			// elements; 13 bytes throw below.
			_byteArrayCount = listBytes.Length / byteArrayLength;
			if ((listBytes.Length % byteArrayLength) != 0)
				throw new ArgumentException("List byte count must be an integer multiple of the byte array length.");
			_byteArrayLength = byteArrayLength;
			// The array is kept, not copied, so the caller must not change it afterwards.
			_listBytes = listBytes;
		}

		/// <summary>
		/// Gets the number of byte arrays in the list.
		/// </summary>
		public int Count
		{
			get { return _byteArrayCount; }
		}

		/// <summary>
		/// Gets the byte array at the specified index in the list.
		/// </summary>
		/// <param name="index">The zero-based index into the byte array list.</param>
		/// <returns>The byte array at the specified index.</returns>
		public byte[] GetAt(int index)
		{
			if (index < 0 || index >= _byteArrayCount)
				throw new ArgumentOutOfRangeException("index");
			int offset = index * _byteArrayLength;
			// Returns a fresh copy, so changing the result never alters the list.
			byte[] byteArray = new byte[_byteArrayLength];
			Array.Copy(_listBytes, offset, byteArray, 0, byteArray.Length);
			return byteArray;
		}

		/// <summary>
		/// Gets a value indicating whether the specified byte
		/// array is a member of the list.
		/// </summary>
		/// <param name="byteArray">The byte array to check for.</param>
		/// <returns>Returns <c>true</c> if the byte array is
		/// a member of the list.</returns>
		public bool Contains(byte[] byteArray)
		{
			bool found = false;

			// An empty list returns false before the length check, so a wrong-length argument
			// throws only when the list has elements.
			if (_byteArrayCount == 0)
			{
				return false;
			}

			if (byteArray == null)
			{
				return false;
			}
			else if (byteArray.Length != _byteArrayLength)
			{
				throw new ArgumentException(FormattableString.Invariant($"Length must be {_byteArrayLength} bytes."));
			}

			// Perform a simple binary search
			int lo = 0, hi = _byteArrayCount - 1;
			// The search needs elements sorted ascending, compared byte by byte from the first
			// byte as unsigned values. On an unsorted list a present element can be reported
			// missing.
			while (lo <= hi)
			{
				// Calculate midpoint and compare
				int mid = (lo + hi) >> 1;
				int comparison = Compare(byteArray, mid);
				if (comparison == 0)
				{
					found = true;
					break;
				}
				else if (comparison > 0)
				{
					lo = mid + 1; // byteArray > currNode so move right
				}
				else
				{
					hi = mid - 1; // byteArray < currNode so move left
				}
			}

			return found;
		}

		private int Compare(byte[] byteArray, int index)
		{
			int comparison = -1;

			// Contains has checked that byteArray.Length equals the element length, so offset + i
			// stays inside the element at index.
			int offset = index * _byteArrayLength;
			for (int i = 0; i < byteArray.Length; i++)
			{
				comparison = byteArray[i].CompareTo(_listBytes[offset + i]);
				if (comparison != 0)
				{
					break;
				}
			}

			return comparison;
		}

		/// <summary>
		/// Reads a byte array list from the specified serialization stream.
		/// </summary>
		/// <param name="reader">The serialization stream.</param>
		/// <returns>The byte array list.</returns>
		public static ByteArrayList ReadFrom(IObjectReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			ByteArrayList byteArrayList = null;
			// Returns null when no object starts here.
			if (reader.ReadStartObject())
			{
				int byteArrayLength = -1;
				byte[] listBytes = null;
				while (reader.ReadNextMemberKey())
				{
					if (reader.MemberKey == MemberKeys.ByteArrayLength)
					{
						byteArrayLength = reader.ReadValueAsInt32();
					}
					else if (reader.MemberKey == MemberKeys.ListBytes)
					{
						listBytes = reader.ReadValueAsBytes(1073741824);
					}
				}
				// Both members are required, in either order; if either is missing, null is
				// returned.
				if (byteArrayLength != -1 && listBytes != null)
				{
					byteArrayList = new ByteArrayList(byteArrayLength, listBytes);
				}
				// Runs even when a member was missing, so the reader is left past the object.
				reader.ReadEndObject();
			}
			return byteArrayList;
		}

		/// <summary>
		/// Writes a byte array list to the specified serialization stream.
		/// </summary>
		/// <param name="writer">The serialization stream.</param>
		public void WriteTo(IObjectWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			writer.WriteStartObject();
			writer.WriteMember(MemberKeys.ByteArrayLength, _byteArrayLength);
			writer.WriteMember(MemberKeys.ListBytes, _listBytes);
			writer.WriteEndObject();
		}
	}
}
