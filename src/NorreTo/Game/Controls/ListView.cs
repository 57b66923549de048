/*
 * Provides a scrollable, vertically stacked list that draws items from a private snapshot of a
 * bound ObservableCollection and leaves drawing each item to subclasses. Bind copies the
 * collection into _items and subscribes to its changes. Each change rebuilds the snapshot and
 * remaps the selection. Measure sums item heights into the virtual bounds that the
 * ScrollViewController scrolls over. Draw and the hit-test helpers walk the items from the top,
 * offset by _scrollPosition, adding each item's height in turn. Press, release and tap events from
 * the scroll controller drive the press-inflate animation, throttled tap notifications and single
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Threading;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// The list is also the IScrollingRegion of its own ScrollViewController, which reads and
    /// writes _scrollPosition through the explicit interface members.
    /// </summary>
    public abstract class ListView<TItem> : Control, IScrollingRegion
    {
        /// <summary>
        /// Shared by every instance with the same TItem as the empty snapshot, so Clear allocates
        /// nothing; no code here adds to it.
        /// </summary>
        static readonly List<TItem> EmptyList = new List<TItem>(0);
        /// <summary>
        /// Counts instances of each closed generic type; it is incremented atomically so every list
        /// gets its own storyboard name.
        /// </summary>
        static int InstanceCount = 0;

        ObservableCollection<TItem> _datasource;
        List<TItem> _items = EmptyList;
        /// <summary>
        /// Index into _items, or -1 for no selection; it is remapped after collection changes and
        /// cleared by Reset and by setting SelectionMode.
        /// </summary>
        int _selectedItemIndex = -1;
        /// <summary>
        /// Index of the item under the current press, or -1; Draw inflates only this item.
        /// </summary>
        int _pressedItemIndex = -1;
        int _itemHeight;
        Thickness _itemPadding;
        Vector2 _scrollPosition = Vector2.Zero;
        Rectangle _virtualBounds;
        string _itemPressedStoryboardName;
        int _verticalScrollBarPadding;
        ScrollViewController _scrollingControl;
        ListViewSelectionMode _selectionMode;
        /// <summary>
        /// Earliest UTC time at which Tapped raises notifications again; MinValue lets the first
        /// tap through.
        /// </summary>
        DateTime _tapStartTime = DateTime.MinValue;

        protected ListView()
        {
            HitTestVisible = true;
            Clip = true;

            var instanceNum = Interlocked.Increment(ref InstanceCount);
            // For example, the third list created gets "ListView3.Press"; the press and release
            // animations of one list both run under this name.
            _itemPressedStoryboardName = "ListView" + instanceNum.ToString(CultureInfo.InvariantCulture) + ".Press";

            _scrollingControl = new ScrollViewController(this);
            _scrollingControl.Pressed += ScrollingControl_Pressed;
            _scrollingControl.Released += ScrollingControl_Released;
            _scrollingControl.Tapped += ScrollingControl_Tapped;

            IsItemSnapEnabled = false;
            IsScrollBarPaddingEnabled = true;
            AnimateSelection = true;
            // Defaults are no snapping, scroll bar width reserved, animated presses, and notified
            // taps at least half a second apart.
            TapInterval = TimeSpan.FromMilliseconds(500.0);
        }

        public IEnumerable<TItem> Items
        {
            get
            {
                // Copies the field reference first, so an enumeration keeps walking the snapshot
                // it started with even if a collection change swaps in a new list.
                var internalItems = _items;
                if (internalItems != null)
                {
                    foreach (var item in internalItems)
                        yield return item;
                }
            }
        }

        public int ItemHeight
        {
            get { return _itemHeight; }
 
            set
            {
                _itemHeight = value;
                // Keeps the scroll controller's small step equal to one row.
                UpdateItemSpacing();
            }
        }

        public Thickness ItemPadding
        {
            get { return _itemPadding; }
            set { _itemPadding = value; }
        }

        public bool IsScrollBarPaddingEnabled { get; set; }

        public int ScrollBarPadding
        {
            get { return _scrollingControl.VerticalScrollBarBounds.Width; }
        }

        public bool AnimateSelection { get; set; }

        public Scale9TextureAsset SelectionBackground { get; set; }

        public Color SelectionColor { get; set; }
        
        public ListViewSelectionMode SelectionMode
        {
            get { return _selectionMode; }
            set
            {
                // Any assignment drops the current selection, even when the new mode equals the
                // old one.
                _selectedItemIndex = -1;
                _selectionMode = value;
            }
        }

        protected TItem SelectedItem
        {
            get
            {
                var internalItems = _items;
                // Returns default(TItem) when nothing is selected or the index is out of range for
                // the current snapshot.
                if (internalItems == null || _selectedItemIndex < 0 || _selectedItemIndex >= internalItems.Count)
                    return default(TItem);

                return internalItems[_selectedItemIndex];
            }
        }

        public TimeSpan TapInterval { get; set; }

        public SoundEffectAsset ItemPressedSound { get; set; }
        public SoundEffectAsset SelectionChangedSound { get; set; }

        protected Action<TItem, GameTime> UpdateItem;

        public event EventHandler<TItem> SelectionChanged;

        public event EventHandler<ListViewItemTappedEventArgs<TItem>> ItemTapped;

        /// <summary>
        /// Extra pixels by which the pressed item's rectangle grows on each side; the press and
        /// release animations drive it.
        /// </summary>
        private Vector2 PressedItemInflate { get; set; }

        #region Scrolling

        Vector2 IScrollingRegion.Position
        {
            get { return _scrollPosition; }
            set { _scrollPosition = value; }
        }

        public bool ShowTouchScrollbars
        {
            get { return _scrollingControl.ShowTouchScrollbars; }
            set { _scrollingControl.ShowTouchScrollbars = value; }
        }

        public bool IsItemSnapEnabled { get; set; }

        bool IScrollingRegion.IsSnapEnabled
        {
            get { return IsItemSnapEnabled; }
        }

        Rectangle IScrollingRegion.VirtualBounds
        {
            get { return _virtualBounds; }
        }

        bool IScrollingRegion.TryFindNearestSnapPoint(Vector2 position, Vector2 velocity, out Vector2 snapPosition, out int snapIndex)
        {
            // Returns false only when snapping is off; an empty list reports success with a zero
            // snap position.
            snapPosition = Vector2.Zero;
            snapIndex = 0;

            if (!IsItemSnapEnabled)
                return false;

            if (_items.Count == 0)
                return true;

            var itemHeight = ItemHeight;
            // A zero row height would make the division below meaningless, so it is refused.
            if (itemHeight == 0)
                throw new NotSupportedException();

            // Splits the scroll offset into a whole row index and a fraction: with 50-pixel rows
            // and Y of 120 that is row 2 with a residual of 0.4.
            var snapIndexExact = position.Y / itemHeight;
            snapIndex = (int)snapIndexExact;

            var residual = snapIndexExact - snapIndex;
            int snapDir = -1;
            // Moving down with any fraction rounds to the next row. At rest the fraction must
            // exceed one half, otherwise the snap goes back to the row above. In the example,
            // velocity 0 keeps row 2 and a positive velocity moves to row 3.
            if (velocity.Y > 0f && residual > 0.001f)
            {
                snapDir = 1;
                ++snapIndex;
            }
            else if (velocity.Y == 0 && residual > 0.5f)
            {
                snapDir = 1;
                ++snapIndex;
            }

            // Integer division counts the whole rows that fit, and clamping stops the last rows
            // from scrolling above the bottom edge. With 10 rows of 50 and a height of 230, 4 rows
            // fit and the index is capped at 6.
            var visibleCount = this.Size.Height / itemHeight;
            var maxSnapIndex = _items.Count - visibleCount;
            if (snapIndex > maxSnapIndex)
                snapIndex = maxSnapIndex;
            if (snapIndex < 0)
                snapIndex = 0;

            snapPosition = new Vector2(0f, snapIndex * itemHeight);
            // When rounding forward, the position is pulled up by the leftover pixels below the
            // last whole row, so that row meets the bottom edge: 3 × 50 − 30 gives 120 in the
            // example.
            if (snapDir > 0)
            {
                var excess = this.Size.Height - (visibleCount * itemHeight);
                snapPosition.Y -= excess;
            }

            return true;
        }

        #endregion Scrolling

        protected TItem GetItemAt(int index)
        {
            return  _items[index];
        }

        /// <summary>
        /// Subclasses may vary row heights; Measure, Draw and both hit-test helpers all use this
        /// method, so they stay consistent.
        /// </summary>
        protected virtual int GetItemHeightAt(int index)
        {
            return _itemHeight;
        }

        protected abstract void DrawItem(TItem item, DrawContext context, GameTime gameTime, Rectangle bounds, Vector2 scale);

        void UpdateItemSpacing()
        {
            _scrollingControl.SmallIncrement = new Vector2(0f, ItemHeight);
        }

        #region Control
        
        public override void Load()
        {
            base.Load();

            // The scroll controller is a child control, and it raises the pointer events this list
            // reacts to.
            AddChild(_scrollingControl);
        }

        public override void Measure()
        {
            base.Measure();
            
            // Sums every item's height into the virtual height, so three 40-pixel rows give 120;
            // the width stays 0.
            var extentY = 0;
            for (var i = 0; i < _items.Count; ++i)
            {
                var item = GetItemAt(i);
                MeasureItem(item);

                extentY += GetItemHeightAt(i);
            }

            _virtualBounds = new Rectangle(0, 0, 0, extentY);
        }

        protected virtual void MeasureItem(TItem item)
        {
        }

        public override void Arrange()
        {
            base.Arrange();

            // The controller covers the whole list. Draw reserves the width of its vertical bar on
            // the right of each row unless scroll bar padding is disabled.
            _scrollingControl.Size = this.Size;

            if (IsScrollBarPaddingEnabled)
            {
                _verticalScrollBarPadding = _scrollingControl.VerticalScrollBarBounds.Width;
            }
            else
                _verticalScrollBarPadding = 0;
        }

        public override void Unload()
        {
            base.Unload();

            // Detaches from the bound collection so its changes no longer reach this list.
            var datasource = _datasource;
            if (datasource != null)
                datasource.CollectionChanged -= Datasource_CollectionChanged;
        }
        
        #endregion Control

        public virtual void Reset()
        {
            _scrollingControl.Reset();
            _selectedItemIndex = -1;
            _pressedItemIndex = -1;
            PressedItemInflate = Vector2.Zero;
        }

        public void Clear()
        {
            Reset();
            // The bound collection stays subscribed, so a later change to it rebuilds the snapshot
            // again.
            _items = EmptyList;
        }

        public virtual void Bind(ObservableCollection<TItem> datasource)
        {
            if (datasource == null)
                throw new ArgumentNullException("datasource");

            var oldDatasource = _datasource;
            if (oldDatasource != null)
                oldDatasource.CollectionChanged -= Datasource_CollectionChanged;

            _datasource = datasource;
            // The snapshot is built before Reset, so selection and press state start cleared
            // against the new items. The handler is attached afterwards and layout is invalidated
            // so Measure recomputes the virtual height.
            ResetDatasource();
            Reset();

            datasource.CollectionChanged += Datasource_CollectionChanged;
            InvalidateLayout();
        }

        void ResetDatasource()
        {
            // Copies into a new list instead of clearing the old one, so code already enumerating
            // the previous snapshot is undisturbed.
            var items = new List<TItem>();
            foreach (var item in _datasource)
                items.Add(item);

            _items = items;
        }

        void Datasource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change rebuilds the whole snapshot, and the selection follows the selected item
            // by value. If that item was removed, IndexOf gives -1; with duplicates, the first
            // equal entry is selected.
            var hadSelection = _selectedItemIndex >= 0;
            var selectedItem = SelectedItem;
            ResetDatasource();
            if (hadSelection)
                _selectedItemIndex = _items.IndexOf(selectedItem);
            InvalidateLayout();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Optional per-item hook set by subclasses; with none assigned, no item is visited.
            var updateItem = UpdateItem;
            if (updateItem == null)
                return;

            var internalItems = _items;
            if (internalItems == null)
                return;

            foreach (var item in internalItems)
            {
                updateItem(item, gameTime);
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            var internalItems = _items;
            if (internalItems == null || internalItems.Count == 0)
                return;

            var itemPaddingVertical = (int)ItemPadding.Vertical;

            var renderBounds = this.RenderBounds;
            // Rows start at the padded top, shifted up by the scroll offset. The row width loses
            // the horizontal padding and the reserved scroll bar width.
            var itemBounds = new Rectangle(renderBounds.Left + (int)ItemPadding.Left, renderBounds.Top + (int)ItemPadding.Top - (int)_scrollPosition.Y, renderBounds.Width - (int)ItemPadding.Horizontal - _verticalScrollBarPadding, 0);

            var selectionBackground = SelectionBackground;
            var itemIndex = 0;
            foreach (var item in internalItems)
            {
                // Rows below the visible area end the loop; rows above it are still stepped
                // through so their heights advance the position.
                if (itemBounds.Top > renderBounds.Bottom)
                    break;

                var itemHeight = GetItemHeightAt(itemIndex);
                // The drawn height excludes vertical padding, but the next row still advances by
                // the full item height.
                itemBounds.Height = itemHeight - itemPaddingVertical;

                if (itemBounds.Bottom > renderBounds.Top)
                {
                    var b = itemBounds;
                    var scale = Vector2.One;
                    // The pressed row grows by the animated amount and its contents scale with it.
                    // With ItemHeight 60, 10 pixels of vertical padding and an inflate of 10, the
                    // rectangle is 70 high and the scale is 70/60.
                    if (SelectionMode != ListViewSelectionMode.None && itemIndex == _pressedItemIndex && PressedItemInflate != Vector2.Zero)
                    {
                        b.Inflate((int)PressedItemInflate.X, (int)PressedItemInflate.Y);
                        scale = new Vector2((float)b.Height / ItemHeight);
                    }

                    // The selection background is drawn beneath the item, inside the same,
                    // possibly inflated, rectangle.
                    if (SelectionMode == ListViewSelectionMode.Single && itemIndex == _selectedItemIndex)
                    {
                        if (selectionBackground != null)
                            context.DrawTexture(selectionBackground, b, SelectionColor);
                        else
                            context.DrawRectangle(b, SelectionColor);
                    }

                    DrawItem(item, context, gameTime, b, scale);
                }

                itemBounds.Y += itemHeight;
                itemIndex++;
            }
        }

        public virtual void ScrollToItem(TItem item)
        {
            Rectangle itemRectangle;
            if (FindItemRectangle(item, out itemRectangle))
            {
                // Centres the item by taking its offset within the content, subtracting half the
                // view height and adding half the item height. An item 500 pixels down and 40 high
                // in a 300-pixel view gives a scroll of 370.
                _scrollPosition.Y = itemRectangle.Top - RenderBounds.Top + (int)_scrollPosition.Y - (RenderBounds.Height / 2) + (itemRectangle.Height / 2);
            }
        }

        void ScrollingControl_Pressed(object sender, PointerEventArgs e)
        {
            // Records the item under the pointer, or -1 for empty space, then starts the grow
            // animation from zero to 10 pixels per side.
            var point = e.GetPosition(this);

            Rectangle itemRectangle;
            int itemIndex = FindItemIndexAt(point, out itemRectangle);

            _pressedItemIndex = itemIndex;

            if (itemIndex >= 0)
            {
                var itemPressedSound = ItemPressedSound;
                if (itemPressedSound != null)
                    this.Scene.Sound.Play(itemPressedSound);

                if (AnimateSelection)
                {
                    StoryboardManager.Play(
                        _itemPressedStoryboardName,
                        (newValue, _) => PressedItemInflate = newValue,
                        null, null, TimeSpan.Zero, null,
                        animations: new[]
                        {
                            new VectorAnimations(
                                Vector2.Zero,
                                new Vector2(10f, 10f),
                                TimeSpan.FromMilliseconds(100.0),
                                new CubicEase(EasingMode.EaseOut))
                        });
                }
            }
        }

        void ScrollingControl_Released(object sender, EventArgs e)
        {
            // Shrinks from whatever inflate the press reached back to zero; the callback after the
            // setter clears the pressed index.
            if(_pressedItemIndex >= 0 && AnimateSelection)
            {
                StoryboardManager.Play(
                    _itemPressedStoryboardName,
                    (newValue, _) => PressedItemInflate = newValue,
                    _ => _pressedItemIndex = -1, null, TimeSpan.Zero, null,
                    animations: new[]
                    {
                        new VectorAnimations(
                            PressedItemInflate,
                            Vector2.Zero,
                            TimeSpan.FromMilliseconds(100.0),
                            new CubicEase(EasingMode.EaseOut))
                    });
            }
        }

        void ScrollingControl_Tapped(object sender, PointerEventArgs e)
        {
            var point = e.GetPosition(this);

            Rectangle itemRectangle;
            int itemIndex = FindItemIndexAt(point, out itemRectangle);

            if (itemIndex >= 0)
            {
                var item = _items[itemIndex];
                // The tap position is passed relative to the item's top-left corner.
                var itemPosition = new Vector2(point.X - itemRectangle.Left, point.Y - itemRectangle.Top);
                var args = new ListViewItemTappedEventArgs<TItem>(item, itemPosition);

                // The tap interval may drop the notifications, but the selection below still
                // changes.
                Tapped(args);

                // The selection changes only in Single mode and only for a different item, so
                // tapping the selected item again raises nothing.
                if (SelectionMode == ListViewSelectionMode.Single && itemIndex != _selectedItemIndex)
                {
                    _selectedItemIndex = itemIndex;
                    OnSelectionChanged(item);
                }
            }
        }

        void Tapped(ListViewItemTappedEventArgs<TItem> e)
        {
            // Taps closer together than TapInterval are ignored: with the default 500 ms, a second
            // tap 200 ms after the first raises neither OnTapped nor ItemTapped.
            if (DateTime.UtcNow < _tapStartTime)
                return;

            _tapStartTime = DateTime.UtcNow + TapInterval;

            // The subclass hook runs before the public event.
            OnTapped(e);

            var itemTapped = ItemTapped;
            if (itemTapped != null)
                itemTapped(this, e);
        }

        protected virtual void OnTapped(ListViewItemTappedEventArgs<TItem> e)
        {
        }

        protected virtual void OnSelectionChanged(TItem item)
        {
            var selectionChangedSound = SelectionChangedSound;
            if (selectionChangedSound != null)
                this.Scene.Sound.Play(selectionChangedSound);

            if (SelectionChanged != null)
                SelectionChanged(this, item);
        }

        bool FindItemRectangle(TItem item, out Rectangle itemRectangle)
        {
            var internalItems = _items;
            if (internalItems == null)
            {
                itemRectangle = default(Rectangle);
                return false;
            }

            var renderBounds = this.RenderBounds;
            // Walks the rows from the scrolled top at full width with no padding, stopping at the
            // first item equal to the argument; the out rectangle means something only when true
            // is returned.
            itemRectangle = new Rectangle(renderBounds.Left, renderBounds.Top - (int)_scrollPosition.Y, renderBounds.Width, 0);

            var found = false;
            var itemIndex = 0;
            foreach (var i in internalItems)
            {
                itemRectangle.Height = GetItemHeightAt(itemIndex);

                if (i.Equals(item))
                {
                    found = true;
                    break;
                }

                itemRectangle.Y += itemRectangle.Height;
                ++itemIndex;
            }

            return found;
        }

        int FindItemIndexAt(Vector2 position, out Rectangle itemRectangle)
        {
            var internalItems = _items;
            if (internalItems == null)
            {
                itemRectangle = Rectangle.Empty;
                return -1;
            }

            var renderBounds = this.RenderBounds;
            // Performs the same walk as FindItemRectangle but is keyed on a point in this
            // control's coordinates; rows below the visible area stop the search and -1 is
            // returned.
            itemRectangle = new Rectangle(renderBounds.Left, renderBounds.Top - (int)_scrollPosition.Y, renderBounds.Width, 0);

            for (var i = 0; i < internalItems.Count; ++i)
            {
                itemRectangle.Height = GetItemHeightAt(i);

                if (itemRectangle.Contains((int)position.X, (int)position.Y))
                {
                    if (i < _items.Count)
                        return i;

                    return -1;
                }

                if (itemRectangle.Top > renderBounds.Bottom)
                    break;

                itemRectangle.Y += itemRectangle.Height;
            }

            return -1;
        }
    }
}
