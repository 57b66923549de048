using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Provides parameter-style attributes for individual text characters during TextRenderer.DrawText.
	/// </summary>
	public sealed class TextDrawAttributes
	{
		private Int32 _position;
		private Int32 _rangeIndex;
		private System.Collections.Generic.List<RangeAttributes> _ranges;
		private RangeAttributes _nextRange;
		internal Color Color;

		/// <summary>
		/// Creates a new TextDrawAttributes.
		/// </summary>
		public TextDrawAttributes()
		{
			_ranges = null;
			// StartIndex Int32.MinValue never equals a character position, so until Reset loads a
			// real range MoveNext leaves Color unchanged.
			_nextRange = RangeAttributes.Empty;
		}

		/// <summary>
		/// Applies the specified color attributes to the text drawing parameters.
		/// </summary>
		/// <param name="startIndex">The starting character index to apply the attributes.</param>
		/// <param name="color">The color at which to draw the text.</param>
		/// <remarks>
		/// Ranges should be added sequentially and cannot overlap.
		/// </remarks>
		public void AddRange(Int32 startIndex, Color color)
		{
			if (_ranges == null)
			{
				_ranges = new System.Collections.Generic.List<RangeAttributes>(8);
			}

			_ranges.Add(new RangeAttributes(startIndex, color));
		}

		/// <summary>
		/// Resets the underlying draw attribute indexing.
		/// </summary>
		public void Reset()
		{
			// Call after adding ranges and before each draw pass. Color is not reset and keeps its
			// last value until the first range applies.
			_position = 0;
			_rangeIndex = 0;

			if (_ranges != null && _ranges.Count > 0)
			{
				_nextRange = _ranges[0];
			}
		}

		/// <summary>
		/// Moves to the next character and updates the current attributes.
		/// </summary>
		public void MoveNext()
		{
			// Only the next range is checked, so ranges must be added in ascending start order.
			// For example, with ranges at 0 (red) and 5 (blue), characters 1 to 4 stay red.
			if (_position == _nextRange.StartIndex)
			{
				Color = _nextRange.Color;
				++_rangeIndex;
				// After the last range, _nextRange keeps a start index already passed, so Color
				// stops changing.
				if (_rangeIndex < _ranges.Count)
				{
					_nextRange = _ranges[_rangeIndex];
				}
			}

			++_position;
		}

		private struct RangeAttributes
		{
			#region Static Members
			internal static readonly RangeAttributes Empty = new RangeAttributes(Int32.MinValue, default(Color));
			#endregion

			#region Constructor
			public RangeAttributes(Int32 startIndex, Color color)
			{
				StartIndex = startIndex;
				Color = color;
			}
			#endregion

			#region Public Properties
			public readonly Int32 StartIndex;
			public readonly Color Color;
			#endregion
		}
	}
}
