using System;

namespace NorreTo.Game
{
	/// <summary>
	/// Defines arguments for the ListViewItemTapped event.
	/// </summary>
	/// <typeparam name="TItem">The type of the tapped item.</typeparam>
	public sealed class ListViewItemTappedEventArgs<TItem> : EventArgs
	{
		/// <summary>
		/// Initializes the event arguments.
		/// </summary>
		/// <param name="item">The tapped item.</param>
		/// <param name="pointerPosition">The position of the pointer.</param>
		internal ListViewItemTappedEventArgs(TItem item, Microsoft.Xna.Framework.Vector2 pointerPosition)
		{
			// Rejected here so handlers can use Item without a check. For a value-type TItem this
			// test is always false.
			if (item == null) { throw new ArgumentNullException("item"); }

			this.Item = item;
			this.PointerPosition = pointerPosition;
		}

		/// <summary>
		/// Gets the item tapped.
		/// </summary>
		public TItem Item { get; }

		/// <summary>
		/// Gets the position of the input pointer.
		/// </summary>
		public Microsoft.Xna.Framework.Vector2 PointerPosition { get; }
	}
}
