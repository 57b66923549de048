/*
 * Implements a menu as a list of MenuItem rows. Each row can have a background, a left icon, text,
 * and on the right either a sub-menu arrow or a toggle icon. Once Font is set, Menu.Update asks
 * each item to build its text drawing data, and DrawItem lays out the row from ItemHeight and
 * ItemPadding. A tap runs the item's action and then reports it as a selection change. MenuItem
 * holds the row's state and drops its cached text whenever Text is set, so the next Update
 * rebuilds it.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    public class Menu : ListView<MenuItem>
    {
        private FontAsset _font;

        public Menu() 
        {
            // Rows get a white background by default; a transparent colour with no ItemBackground
            // draws none.
            ItemBackgroundColor = Color.White;
        }

        public Scale9TextureAsset ItemBackground { get; set; }

        public Color ItemBackgroundColor { get; set; }

        public TextureAsset SelectItemIcon { get; set; }

        public TextureAsset ToggleItemIcon { get; set; }

        public TextureAsset ToggleItemOffIcon { get; set; }

        public FontAsset Font 
        {
            get { return _font; }
            set { 
                _font = value; 
            }
        }

        protected override void OnTapped(ListViewItemTappedEventArgs<MenuItem> e)
        {
            base.OnTapped(e);

            // Runs the item's own action, then plays the selection sound and raises
            // SelectionChanged for it whatever SelectionMode is; both follow the base class's tap
            // interval.
            e.Item.OnTapped(this, GameBase.EmptyEventArgs);
            OnSelectionChanged(e.Item);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Text data is built only once a font exists, because each item constructs it from
            // Font.
            if (Items != null && Font != null)
            {
                foreach (var item in Items)
                {
                    item.Update(this);
                }
            }
        }

        protected override void DrawItem(MenuItem item, DrawContext context, GameTime gameTime, Rectangle bounds, Vector2 scale)
        {
            // A nine-slice background image takes priority over the plain colour.
            if (ItemBackground != null && ItemBackground.DrawInfo != null)
            {
                context.DrawTexture(ItemBackground.DrawInfo, bounds, ItemBackgroundColor);
            }
            else if (ItemBackgroundColor.A != 0)
            {
                context.DrawRectangle(bounds, ItemBackgroundColor);
            }

            // Icons are three quarters of the padded row height, so ItemHeight 60 with 10 pixels
            // of vertical padding gives 37.5.
            var iconSize = (ItemHeight - ItemPadding.Vertical) * 0.75f;

            var paddingXAmount = 25;
            var iconPadding = 15;
            var textPadding = 30;
            // Text starts 30 pixels in, and in the example moves to 30 + 37 + 15 = 82 when a left
            // icon is present; the width keeps its first value, the row width less 30.
            var textWidth = bounds.Width - textPadding;

            // icon
            if (item.Icon != null)
            {
                // Scaling by iconSize over the texture height makes the icon iconSize tall, and
                // the origin at half its height centres it on the row's middle.
                var iconScale = new Vector2(iconSize / item.Icon.Height);
                context.DrawTexture(
                    item.Icon,
                    new Vector2(bounds.X + paddingXAmount, bounds.Y + (bounds.Height / 2)),
                    item.IconColor,
                    Angle.Zero,
                    new Vector2(0f, (item.Icon.Height / 2)),
                    iconScale,
                    FlipOptions.None,
                    null);

                textPadding += (int)iconSize + iconPadding;
            }

            // toggle icon or select item icon
            if (item.HasToggle || item.HasSubItems)
            {
                // Rows with a right-hand icon lose (int)iconSize − 25 pixels of text width, 12 in
                // the example.
                textWidth -= ((int)iconSize) - paddingXAmount;
            }

            // text
            var textDrawInfo = item.TextDrawInfo;
            if (textDrawInfo != null)
            {
                var textBounds = new Rectangle(bounds.X + textPadding, bounds.Top, textWidth, bounds.Height);
                // Text is left-aligned, vertically centred and drawn with the pressed-row scale
                // from the base class.
                context.DrawText(textDrawInfo, textBounds, ForegroundColor, Origin.MiddleLeft, scale);
            }

            if (SelectItemIcon != null && item.HasSubItems)
            {
                // The sub-menu arrow is smaller, 0.4 of the padded height (20 pixels in the
                // example), and sits 25 pixels in from the right edge.
                var iconSizeSelect = (ItemHeight - ItemPadding.Vertical) * 0.4f;
                var iconScaleSelect = new Vector2(iconSizeSelect / SelectItemIcon.Height);
                context.DrawTexture(
                    SelectItemIcon,
                    new Vector2(bounds.Right - iconSizeSelect - paddingXAmount, bounds.Top + (bounds.Height / 2)),
                    ForegroundColor,
                    Angle.Zero,
                    new Vector2(0f, (SelectItemIcon.Height / 2)),
                    iconScaleSelect,
                    FlipOptions.None,
                    null);
            }

            // toggle item
            if (item.HasToggle)
            {
                // On and off states use separate textures, and a missing texture for the current
                // state draws nothing.
                if (item.IsToggledOn)
                {
                    if (ToggleItemIcon != null)
                    {
                        // draw check mark
                        var toggleIconScale = new Vector2(iconSize / ToggleItemIcon.Height);
                        context.DrawTexture(
                            ToggleItemIcon,
                            new Vector2(bounds.Right - iconSize - paddingXAmount, bounds.Top + (bounds.Height / 2)),
                            ForegroundColor,
                            Angle.Zero,
                            new Vector2(0f, (ToggleItemIcon.Height / 2)),
                            toggleIconScale,
                            FlipOptions.None,
                            null);
                    }
                }
                else
                {
                    if (ToggleItemOffIcon != null)
                    {
                        // draw unchecked icon
                        var toggleIconScale = new Vector2(iconSize / ToggleItemOffIcon.Height);
                        context.DrawTexture(
                            ToggleItemOffIcon,
                            new Vector2(bounds.Right - iconSize - paddingXAmount, bounds.Top + (bounds.Height / 2)),
                            ForegroundColor,
                            Angle.Zero,
                            new Vector2(0f, (ToggleItemOffIcon.Height / 2)),
                            toggleIconScale,
                            FlipOptions.None,
                            null);
                    }
                }
            }
        }
    }

    public class MenuItem
    {
        private string _text;
        private EventHandler _tapAction;

        public MenuItem(EventHandler tapAction, string text, TextureAsset icon, Color iconColor, bool hasSubItems = false, bool hasToggle = false)
        {
            // Both the action and the text are required.
            if (tapAction == null)
                throw new ArgumentNullException("tapAction");
            if (text == null)
                throw new ArgumentNullException("text");

            Icon = icon;
            IconColor = iconColor;
            Text = text;
            HasSubItems = hasSubItems;
            HasToggle = hasToggle;
            _tapAction = tapAction;
        }

        /// <summary>
        /// Defaults the icon colour to white.
        /// </summary>
        public MenuItem(EventHandler tapAction, string text, TextureAsset icon = null, bool hasSubItems = false, bool hasToggle = false) : this(tapAction, text, icon, Color.White, hasSubItems, hasToggle)
        {

        }

        public TextureAsset Icon { get; set; }

        public Color IconColor { get; set; }

        public string Text 
        {
            get { return _text; }
            set
            {
                _text = value;
                // Drops the cached text data so the next Menu.Update rebuilds it with the new
                // string.
                TextDrawInfo = null;
            }
        }

        public bool HasSubItems { get; set; }

        public bool HasToggle { get; set; }

        public bool IsToggledOn { get; set; }

        public object Tag { get; set; }

        internal TextDrawInfo TextDrawInfo { get; set; }

        public void OnTapped(object sender, EventArgs e)
        {
            _tapAction(sender, e);
        }

        internal void Update(Menu menu)
        {
            // Built once with the menu's current font and kept until Text is set again, so a later
            // Font change does not reach rows already built.
            if (TextDrawInfo == null)
            {
                TextDrawInfo = new TextDrawInfo(menu.Font);
                TextDrawInfo.Text = _text;
            }
        }
    }
}
