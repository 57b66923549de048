using System;
using System.Collections.Generic;

namespace MatchSolitaire.Model
{
	/// <summary>
	/// Byte array equality comparer
	/// </summary>
	internal sealed class ByteArrayEqualityComparer : EqualityComparer<byte[]>
	{
		/// <summary>
		/// Gets the default comparer.
		/// </summary>
		public static ByteArrayEqualityComparer Default = new ByteArrayEqualityComparer();

		/// <summary>
		/// Determines whether the specified byte arrays are
		/// equal.
		/// </summary>
		/// <param name="a">The first array.</param>
		/// <param name="b">The second array.</param>
		/// <returns>Returns <c>true</c> if the arrays are equal.</returns>
		public override bool Equals(byte[] a, byte[] b)
		{
			// Two null arrays are equal; a null array never equals a non-null one.
			if (a == null || b == null)
			{
				return a == b;
			}

			if (a.Length != b.Length)
			{
				return false;
			}

			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Generates a hash code for the specified byte array.
		/// </summary>
		/// <param name="bytes">The byte array.</param>
		/// <returns>Returns a hash for the array.</returns>
		public override int GetHashCode(byte[] bytes)
		{
			unchecked
			{
				// FNV-1a over the contents: start from the offset basis, then XOR each byte and
				// multiply by the prime. The unchecked block lets the multiply wrap.
				int hash = (int)2166136261;

				for (int i = 0; i < bytes.Length; i++)
				{
					hash = (hash ^ bytes[i]) * 16777619;
				}

				// Further shift-and-mix steps. The hash depends only on the bytes, so arrays that
				// Equals accepts always hash alike.
				hash += (hash << 13);
				hash ^= (hash >> 7);
				hash += (hash << 3);
				hash ^= (hash >> 17);
				hash += (hash << 5);

				return hash;
			}
		}
	}
}
