/*
 * Draws one journey section as a tappable tile: a scaled background image, a star, a completion or
 * partial-progress overlay, the section name, its level range and a marker when it is the current
 * section. RefreshInfo copies progress and the current flag from the section, and only after it
 * runs does drawing reflect them; Load builds the text once. Every pointer event goes to a tap
 * recogniser, and a recognised tap disables the tile and then runs TappedAction.
 */
using System;
using System.Linq;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class JourneyTileView : Control, ITapGestureDelegate
    {
        JourneySection _journeySection;
        float _percentComplete;
        bool _isComplete;
        bool _isCurrent;
        TextDrawInfo _titleTextInfo;
        TextDrawInfo _levelsTextInfo;
        TapGestureRecognizer _tapRecognizer;

        public JourneyTileView(JourneySection journeySection)
        {
            if (journeySection == null)
                throw new ArgumentNullException("journeySection");

            _journeySection = journeySection;
            ForegroundColor = Color.White;
            HitTestVisible = true;

            _tapRecognizer = new TapGestureRecognizer(this, false) { MinimumTapTime = TimeSpan.FromMilliseconds(250) };
        }

        ThemeManager Theme => ThemeManager.Instance;

        public TextureAsset Image { get; set; }

        public bool IsComplete => _isComplete;

        public bool IsCurrent => _isCurrent;

        public void RefreshInfo()
        {
            var percentComplete = _journeySection.GetPercentComplete();
            // Progress is clamped to 0..1 for drawing, so 1.3 draws a full bar, while the raw
            // value decides completion.
            _percentComplete = MathHelper.Clamp(percentComplete, 0, 1);
            // Completion only latches on: once set, a later refresh below 1 does not clear it.
            if (percentComplete >= 1)
            {
                _isComplete = true;
            }
            _isCurrent = _journeySection.IsCurrent;
        }

        public override bool Enabled
        {
            // The getter reports the section's enabled flag; the setter stores the value in the
            // base property.
            get => _journeySection.IsEnabled;
            set => base.Enabled = value;
        }

        public Action TappedAction { get; set; }

        public override void Load()
        {
            _titleTextInfo = new TextDrawInfo(Theme.XLargeFont)
            {
                Text = _journeySection.Name,
            };

            _levelsTextInfo = new TextDrawInfo(Theme.NormalFont)
            {
                Text = string.Format("LEVELS {0}-{1}", _journeySection.StartLevelIndex, _journeySection.EndLevelIndex),
            };
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            var image = Image;
            if (image != null)
            {
                var tintColor = Theme.ImageTintColor;

                // Locked sections draw at half opacity, and this factor multiplies every tinted
                // draw below.
                Opacity = _journeySection.IsUnlocked ? 1 : 0.5f;

                var bounds = RenderBounds;
                // A uniform scale that fits the image inside the bounds: a 400x200 image in
                // 320x320 bounds scales by min(0.8, 1.6) = 0.8.
                var scale = new Vector2(Math.Min(bounds.Width / (float)image.Width, bounds.Height / (float)image.Height));
                // Origin fractions align the scaled image within the bounds. With a centre origin
                // (0.5, 0.5) and the example above, the image starts 0.5 × (320 − 160) = 80 pixels
                // below the top.
                var origin = new Vector2(bounds.X + Origin.X * (bounds.Width - scale.X * image.Width), bounds.Y + Origin.Y * (bounds.Height - scale.Y * image.Height));

                context.DrawTexture(image, origin, tintColor * Opacity, Angle.Zero, NorreTo.Game.Origin.TopLeft, scale);

                if (_isComplete)
                {
                    context.DrawTexture(Theme.StarCompleteTexture, new Vector2(15), Theme.GoldStarColor * Opacity, Rotation, NorreTo.Game.Origin.TopLeft, scale * 0.8f);
                    context.DrawTexture(Theme.JourneyTileCompleteOverlayTexture, origin, tintColor * Opacity, Angle.Zero, NorreTo.Game.Origin.TopLeft, scale);
                }
                else
                {
                    context.DrawTexture(Theme.StarEmptyTexture, new Vector2(15), Theme.SilverStarColor * 0.45f * Opacity, Rotation, NorreTo.Game.Origin.TopLeft, scale * 0.8f);
                    if (_percentComplete > 0)
                    {
                        // The progress overlay is cropped to the completed share of its width,
                        // rounded to the nearest pixel: 0.4 of a 300-wide texture shows 120
                        // pixels.
                        var sourceRectangle = new Rectangle(0, 0, (int)(Theme.JourneyTileProgressOverlayTexture.Width * _percentComplete + 0.5f), Theme.JourneyTileProgressOverlayTexture.Height);
                        context.DrawTexture(Theme.JourneyTileProgressOverlayTexture, origin, tintColor * Opacity, Angle.Zero, NorreTo.Game.Origin.TopLeft, scale, FlipOptions.None, sourceRectangle);
                    }
                }

                // The title is anchored by its bottom-left corner, 18 pixels above the tile's
                // bottom edge.
                context.DrawText(_titleTextInfo, new Vector2(20, Size.Height - 18), Theme.NormalTextColor, NorreTo.Game.Origin.BottomLeft, Vector2.One);
                if (_levelsTextInfo.Text != null)
                {
                    context.DrawText(_levelsTextInfo, new Vector2(20, 80), Theme.AccentColor, NorreTo.Game.Origin.TopLeft, Vector2.One);
                }

                if (_isCurrent)
                {
                    context.DrawTexture(Theme.FlipViewIndicatorTexture, new Vector2(308, 148), Theme.AccentColor, Angle.Zero, NorreTo.Game.Origin.Center, new Vector2(0.25f));
                }
            }
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // Every pointer event goes to the recogniser, and its result is returned unchanged.
            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.CapturePointer(int pointerId) => CapturePointer(pointerId);
        void ITapGestureDelegate.ReleasePointer(int pointerId) => ReleasePointer(pointerId);
        void ITapGestureDelegate.OnBeginGesture() { }
        void ITapGestureDelegate.OnEndGesture() { }
        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            Enabled = false;
            TappedAction?.Invoke();
        }
    }
}
