/*
 * Provides a band that slides in at the bottom of the control. It shows either a message with an
 * icon and a sparkle effect or, when no message is given, a help button that opens a help page.
 * Load builds the text, icon, button and twenty hidden gleam sprites; Measure sizes them, and
 * Arrange lays them out in the bottom ContentHeight pixels. Show and Hide animate Translation
 * between the control's height and zero and switch the gleams on or off, while _isHiding blocks
 * taps from the moment Hide is called. A press no child takes, while visible and not hiding, runs
 * TappedAction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class NotificationOverlayView : Control
    {
        TextBlock _messageTextBlock;
        Image _icon;
        TextButton _button;
        /// <summary>
        /// Width of the text-plus-icon group with its margins, computed in Measure and used by
        /// Arrange to center that group.
        /// </summary>
        Size _messageSize;
        SpriteBatchControl<GleamSprite> _gleamOverlaySpriteBatch;
        FastRandom _fastRandom;
        /// <summary>
        /// Set by Hide and cleared by Show; while true, HandlePointerEvent does not invoke
        /// TappedAction.
        /// </summary>
        bool _isHiding;

        /// <summary>
        /// Invoked for a press that no child handled while the overlay is visible and not hiding.
        /// </summary>
        public Action TappedAction;

        /// <summary>
        /// Height of the band at the bottom of the control where all content is placed.
        /// </summary>
        public readonly int ContentHeight = 140;

        public NotificationOverlayView()
        {
            HitTestVisible = true;
            Visible = false;
        }

        ThemeManager Theme { get { return ThemeManager.Instance; } }

        public override void Load()
        {
            base.Load();

            _fastRandom = new FastRandom();

            _messageTextBlock = new TextBlock()
            {
                Font = Theme.LargeFont,
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.MiddleLeft,
                TextOrigin = Origin.Center,
                LineBreakMode = LocalizableString.LineBreakMode,
            };
            AddChild(_messageTextBlock);

            _icon = new Image()
            {
                ImageOrigin = Origin.Center,
                Origin = Origin.Center,
            };
            AddChild(_icon);

            _button = new TextButton()
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("HELP"),
                Caption = LocalizableString.Localize("TIPS AND DEMOS ONLINE"),
                TappedAction = Button_Tapped,
                HitTestVisible = true,
            };
            AddChild(_button);

            // Starts disabled and hidden; Show with a message turns it on and Hide turns it off.
            _gleamOverlaySpriteBatch = new SpriteBatchControl<GleamSprite>(0)
            {
                Origin = Origin.Center,
                Enabled = false,
                Visible = false,
            };
            AddChild(_gleamOverlaySpriteBatch);

            // The twenty sprites are created once and kept invisible; Show restarts these same
            // sprites rather than creating new ones.
            for (int i = 0; i < 20; i++)
            {
                var sprite = new GleamSprite()
                {
                    Origin = Origin.Center,
                    IsVisible = false,
                };
                _gleamOverlaySpriteBatch.Add(sprite);
            }

            _gleamOverlaySpriteBatch.Snapshot();
        }

        public override void Measure()
        {
            base.Measure();
            _messageTextBlock.Size = new Size(270, _messageTextBlock.Size.Height);
            _icon.Size = new Size(60);
            _button.Size = new Size(280, 70);

            // Example: 270 text + 60 icon + 30 margin = 360 wide, with height taken from the
            // control; the gleam area is 20 narrower and 40 shorter, so 340 wide.
            _messageSize = new Size(_messageTextBlock.Size.Width + _icon.Size.Width + 30, Size.Height);
            _gleamOverlaySpriteBatch.Size = new Size(_messageSize.Width - 20, _messageSize.Height - 40);
        }

        public override void Arrange()
        {
            base.Arrange();

            // Example: a 300-high control gives a band from y 160 to 300 centered at y 230; the
            // text, icon and gleams are centered on that y, and the button sits 5 lower.
            var renderBounds = new Rectangle(0, Size.Height - ContentHeight, Size.Width, ContentHeight);
            var contentBoundsCenter = renderBounds.Center;

            // Message & Icon
            var messageBounds = new Rectangle(contentBoundsCenter.X - _messageSize.Width / 2, 0, _messageSize.Width, _messageSize.Height);
            // The text block's left edge sits 270 + 18 in from the group's right edge, and the
            // icon's center 40 in from its left edge (half of 60 plus 10).
            _messageTextBlock.Position = new Vector2(messageBounds.Right - _messageTextBlock.Size.Width - 18, contentBoundsCenter.Y);
            _icon.Position = new Vector2(messageBounds.Left + _icon.Size.Width / 2 + 10, contentBoundsCenter.Y);
            _gleamOverlaySpriteBatch.Position = contentBoundsCenter.ToVector2();

            // Button
            _button.Position = new Vector2(messageBounds.Left + messageBounds.Width / 2, contentBoundsCenter.Y + 5);

            // if we're visible, we're going to have to reposition because things move
            // around because the message size has changed.
            if (Visible)
            {
                // Show moves Translation to (0, Size.Height) and Hide moves it back to zero, so a
                // visible overlay is snapped to the shown offset for its new size instead of
                // finishing an animation toward the old one.
                StopAnimation();
                Translation = new Vector2(0, Size.Height);
            }
        }

        public void Show(string message = null, TextureAsset icon = null)
        {
            // Cleared first so taps work again even if a Hide was still animating.
            _isHiding = false;

            ApplyTheme();
            _messageTextBlock.Text = message;
            _icon.Source = icon;

            TranslateToDelta(new Vector2(0, Size.Height), TimeSpan.Zero, TimeSpan.FromMilliseconds(250), () =>
            {
                Visible = true;
            }, ease: new CubicEase(EasingMode.EaseOut));


            // With no message, the help button is offered and the gleams are left as they were.
            // With a message, the button is hidden and each gleam restarts its sparkle, with
            // InitializeGleam choosing its place and size.
            if (message == null)
            {
                _button.Visible = true;
            }
            else
            {
                _button.Visible = false;

                _gleamOverlaySpriteBatch.Enabled = true;
                _gleamOverlaySpriteBatch.Visible = true;

                foreach (var child in _gleamOverlaySpriteBatch)
                {
                    child.StartSparkle(InitializeGleam);
                }
            }
        }

        void ApplyTheme()
        {
            // Alpha 224 of 255 makes the band mostly opaque over what lies behind it.
            BackgroundColor = Color.FromNonPremultiplied(31, 8, 65, 224);
            _button.ForegroundColor = Theme.NormalTextColor;
            _button.BorderWidth = 1;
        }

        /// <summary>
        /// Slides Translation back to zero but turns the gleams off at once, without waiting for
        /// the slide to end.
        /// </summary>
        public void Hide()
        {
            _isHiding = true;

            TranslateToDelta(Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, () =>
            {
                Visible = false;
            }, ease: new CubicEase(EasingMode.EaseOut));

            _gleamOverlaySpriteBatch.Enabled = false;
            _gleamOverlaySpriteBatch.Visible = false;
        }

        void Button_Tapped()
        {
            // Hides first, then opens the localized help address.
            Hide();
            UriNavigator.NavigateToUrl(LocalizableString.Localize("https://matchsolitaire.com/help/en/"));
        }

        void InitializeGleam(GleamSprite gleam)
        {
            // Places the gleam at a random point within the gleam batch bounds and gives it one
            // random scale from 1 to 2 for both axes.
            var bounds = _gleamOverlaySpriteBatch.Bounds;
            gleam.Position = new Vector2(_fastRandom.Next(0, bounds.Width), _fastRandom.Next(0, bounds.Height));
            gleam.Scale = new Vector2(_fastRandom.NextSingle(1.0f, 2f));
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            var result = base.HandlePointerEvent(e);

            // Returns the children's result unchanged when a child took the event, the event is
            // not a press start, or the overlay is hidden or hiding.
            if (result || e.State != PointerEventState.Began || !Visible || _isHiding)
                return result;

            if (TappedAction != null)
                TappedAction();

            // The press is consumed even when TappedAction is null.
            return true;
        }
    }
}
