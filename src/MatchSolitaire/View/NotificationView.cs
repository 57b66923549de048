/*
 * Shows a one-line notification message that slides in from the left, with an optional sparkle
 * effect over the text. Show sets the label text and colour, starts the slide, calls Measure so
 * the sparkle area fits the new text, and then turns the sparkle batch on or off. In hold mode the
 * message stays on screen after sliding in. Otherwise it waits, slides out to the right and then
 * calls NextMessage, which hides the view and the sparkles. Load must run before Show, because
 * Show, Measure and Arrange use the children that Load creates.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class NotificationView : Control
    {
        private ShadowLabel _messageLabel;
        private SpriteBatchControl<GleamSprite> _gleamOverlaySpriteBatch;
        /// <summary>
        /// Picks a random spot and size for each gleam when its sparkle is (re)started, through
        /// InitializeGleam.
        /// </summary>
        private MatchSolitaire.ViewModel.FastRandom _fastRandom;

        private static readonly TimeSpan AnimateInDuration = TimeSpan.FromMilliseconds(250);
        /// <summary>
        /// Used as the delay before the slide-out, so a non-held message stays fully on screen for
        /// two seconds.
        /// </summary>
        private static readonly TimeSpan AnimatePauseDuration = TimeSpan.FromMilliseconds(2000);
        private static readonly TimeSpan AnimateOutDuration = TimeSpan.FromMilliseconds(150);

        public NotificationView()
        {
            // Starts hidden. The slide-in animation sets Visible through its first callback, so
            // nothing shows until a message is animating.
            Visible = false;
        }

        private ThemeManager Theme =>
            ThemeManager.Instance;

        public override void Load()
        {
            base.Load();
            _fastRandom = new MatchSolitaire.ViewModel.FastRandom();
            _messageLabel = new ShadowLabel
            {
                Font = Theme.TitleFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center
            };
            AddChild(_messageLabel);
            // The sparkle batch starts disabled and hidden. Show turns it on only when sparkle is
            // requested, and NextMessage turns it off again.
            _gleamOverlaySpriteBatch = new SpriteBatchControl<GleamSprite>(0)
            {
                Origin = Origin.Center,
                Enabled = false,
                Visible = false,
            };
            AddChild(_gleamOverlaySpriteBatch);
            const int GleamOverlaySpriteCount = 10;
            for (int i = 0; i < GleamOverlaySpriteCount; i++)
            {
                var item = new GleamSprite
                {
                    Origin = Origin.Center,
                    IsVisible = false,
                };
                _gleamOverlaySpriteBatch.Add(item);
            }
            // Called once, after all ten gleams have been added.
            _gleamOverlaySpriteBatch.Snapshot();
        }

        public override void Measure()
        {
            base.Measure();
            _messageLabel.Size = Size;
            var textBounds = _messageLabel.TextBounds;
            // The sparkle area is the text bounds shrunk by 20 in each dimension, so gleams stay
            // inside the lettering. For example, 300x80 text bounds give a 280x60 area. It depends
            // on the current text, which is why Show calls Measure after changing the message.
            _gleamOverlaySpriteBatch.Size = new Size(textBounds.Width - 20, textBounds.Height - 20);
        }

        public override void Arrange()
        {
            base.Arrange();
            var center = RenderBounds.Center.ToVector2();
            _messageLabel.Position = center;
            _gleamOverlaySpriteBatch.Position = center;
        }

        public void Show(string message, bool hold = false, bool sparkle = false)
        {
            _messageLabel.Text = message;
            _messageLabel.ForegroundColor = Theme.AccentColor2;
            if (hold)
            {
                AnimateIn(TimeSpan.FromMilliseconds(500));
            }
            else
            {
                AnimateInOut(TimeSpan.FromMilliseconds(500));
            }
            // Runs after the text is set, so the gleam area matches the new message before the
            // gleams are placed.
            Measure();
            if (sparkle)
            {
                _gleamOverlaySpriteBatch.Enabled = true;
                _gleamOverlaySpriteBatch.Visible = true;
                foreach (var gleam in _gleamOverlaySpriteBatch)
                {
                    // Every gleam is restarted with InitializeGleam, which gives it a fresh random
                    // position and scale.
                    gleam.StartSparkle(InitializeGleam);
                }
            }
            else
            {
                _gleamOverlaySpriteBatch.Enabled = false;
                _gleamOverlaySpriteBatch.Visible = false;
            }
        }

        /// <summary>
        /// Reached only at the end of the slide-out in AnimateInOut, so a message shown with hold
        /// stays visible until something else hides the view.
        /// </summary>
        private void NextMessage()
        {
            Visible = false;
            _gleamOverlaySpriteBatch.Enabled = false;
            _gleamOverlaySpriteBatch.Visible = false;
        }
        
        private void AnimateIn(TimeSpan delay)
        {
            var inRect = RenderBounds;
            var inPoint = Vector2.Zero;
            // Offsets are relative to the label's arranged centre. With a 400-wide view the label
            // starts at (-400, 0), one full width to the left, and eases to (0, 0).
            var outPointLeft = new Vector2(inPoint.X - inRect.Width, inPoint.Y);
            _messageLabel.TranslateFromDelta(outPointLeft, inPoint, delay, AnimateInDuration, () => Visible = true);
        }

        private void AnimateInOut(TimeSpan delay)
        {
            var inRect = RenderBounds;
            var inPoint = Vector2.Zero;
            var outPointLeft = new Vector2(inPoint.X - inRect.Width, inPoint.Y);
            // The exit point mirrors the entry point: one view width to the right of the rest
            // position.
            var outPoint = new Vector2(inPoint.X + inRect.Width, inPoint.Y);
            _messageLabel.TranslateFromDelta(outPointLeft, inPoint, delay, AnimateInDuration, () => Visible = true, () =>
            {
                // Chained as the end callback of the slide-in. It waits AnimatePauseDuration,
                // slides right over AnimateOutDuration, then hides everything through NextMessage.
                _messageLabel.TranslateToDelta(outPoint, AnimatePauseDuration, AnimateOutDuration, null, () => NextMessage());
            });
        }

        private void InitializeGleam(GleamSprite gleam)
        {
            var size = _gleamOverlaySpriteBatch.Bounds;
            // Bounds come from the sparkle batch, so the gleams are spread over the area Measure
            // derived from the text.
            gleam.Position = new Vector2(_fastRandom.Next(0, size.Width), _fastRandom.Next(0, size.Height));
            gleam.Scale = new Vector2(_fastRandom.NextSingle(1.5f, 2.5f));
        }
    }
}
