/*
 * A round, tappable button that draws an image scaled to fit its bounds, a caption below it, an
 * optional overlay image and an optional progress ring. Taps go through a TapGestureRecognizer,
 * which calls back through ITapGestureDelegate. On press the image and overlay ease down to 0.9
 * scale, on release they return to 1, and a completed tap invokes TappedAction. Show, Hide, Flash
 * and Attract run chained animations on the control itself; Flash and Attract restart themselves
 * from their own end callbacks. The caption and overlay exist only after Load, so Caption,
 * Measure, Arrange and Update need Load to have run first.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public class RoundLabelButton : Control, ITapGestureDelegate
    {
        /// <summary>
        /// Static, so all buttons share one generator for the random Attract delays.
        /// </summary>
        private static readonly FastRandom _FastRandom = new FastRandom();

        private TapGestureRecognizer _tapRecognizer;
        private Label _caption;
        private Image _overlayImage;
        /// <summary>
        /// Drives the press scale. Its value is copied into _animationScale, which scales both the
        /// drawn image and the overlay.
        /// </summary>
        private FloatAnimation _tappedAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        private float _animationScale = 1f;
        /// <summary>
        /// Multiplies the hit-test radius. The default of 2 accepts taps up to twice the drawn
        /// radius from the centre.
        /// </summary>
        public float HitTestScale = 2f;
        
        public RoundLabelButton()
        {
            HitTestVisible = true;
            AnimatePressedAction = true;
            ForegroundColor = Color.White;
            _tapRecognizer = new TapGestureRecognizer(this)
            {
                MinimumTapTime = TimeSpan.FromSeconds(0.25f),
            };
        }

        private ThemeManager Theme =>
            ThemeManager.Instance;

        public override void Load()
        {
            base.Load();
            _caption = new Label
            {
                Font = Theme.MediumFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center
            };
            AddChild(_caption);
            _overlayImage = new Image
            {
                Origin = Origin.Center
            };
            AddChild(_overlayImage);
        }

        public override void Measure()
        {
            base.Measure();
            // The caption is a fixed 25 units tall and as wide as the button. The overlay is 25%
            // taller than the button.
            _caption.Size = new Size(Size.Width, 25);
            _overlayImage.Size = new Size(Size.Width, (int)(Size.Height * 1.25f));
        }

        public override void Arrange()
        {
            base.Arrange();
            var center = RenderBounds.Center.ToVector2();
            // The caption's top edge is placed at a y equal to the button's height, so it hangs
            // below the image.
            _caption.Position = new Vector2(center.X, Size.Height);
            // Lifts the overlay above centre. For example, a 100-high button with centre y 50
            // gives 50 * 0.8 - 10 = 30.
            _overlayImage.Position = new Vector2(center.X, center.Y * 0.8f - Size.Height * 0.1f);
        }

        public TextureAsset Image { get; set; }

        public TextureAsset OverlayImage
        {
            // Before Load there is no overlay: the getter returns null and the setter discards the
            // value.
            get => _overlayImage?.Source; 
            set
            {
                if (_overlayImage != null)
                {
                    _overlayImage.Source = value;
                }
            }
        }

        public string Caption
        {
            // _caption is created in Load, so reading or setting Caption before Load throws
            // NullReferenceException.
            get => _caption.Text;
            set => _caption.Text = value;
        }

        public Action BeginTapAction { get; set; }

        public bool AnimatePressedAction { get; set; }

        public Action TappedAction { get; set; }

        public virtual void Show()
        {
            // Calling Show again while already visible does nothing, so a running show animation
            // is not restarted.
            if (Visible)
            {
                return;
            }
            ScaleFrom(Vector2.Zero, Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, null, new CubicEase(EasingMode.EaseIn));
            // Visible is set in the fade's first callback, so the button is visible for the whole
            // grow-and-fade-in.
            FadeFrom(0f, 1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), () => Visible = true, null, new LinearEase());
        }

        public virtual void Hide()
        {
            if (!Visible)
            {
                return;
            }
            ScaleFrom(Vector2.One, Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, null, new CubicEase(EasingMode.EaseOut));
            // Hides the button and resets state only after the 250 ms fade. StopAnimation then
            // restores opacity 1 and zero rotation, ready for the next Show.
            FadeTo(0f, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, () =>
            {
                Visible = false;
                StopAnimation();
            }, new LinearEase());
        }

        public void Flash()
        {
            // Fades to 0.75 over 750 ms, back to 1 over 500 ms, then calls Flash again. It loops
            // with no end condition of its own.
            FadeTo(0.75f, TimeSpan.Zero, TimeSpan.FromMilliseconds(750), null, () =>
            {
                const float opacity = 1f;
                var delay = TimeSpan.Zero;
                var duration = TimeSpan.FromMilliseconds(500);
                IEasingFunction ease = new CubicEase(EasingMode.None);
                FadeTo(opacity, delay, duration, null, () => Flash(), ease);
            }, new CubicEase(EasingMode.EaseIn));
        }

        public void Attract()
        {
            // Waits 2 to 2.5 s, wiggles by 0.06 radians, and repeats forever.
            Attract(Angle.FromRadians(0.06f), TimeSpan.FromSeconds(2f), TimeSpan.FromSeconds(0.5f));
        }

        private void Attract(Angle angle, TimeSpan delay, TimeSpan additionalDelay)
        {
            int minDelayInMs = (int)delay.TotalMilliseconds;
            int maxDelayInMs = (int)(minDelayInMs + additionalDelay.TotalMilliseconds);
            // For example, 2 s plus 0.5 s gives a random delay drawn with Next(2000, 2500), picked
            // again on every cycle.
            var actualDelaySpan = TimeSpan.FromMilliseconds(_FastRandom.Next(minDelayInMs, maxDelayInMs));
            // With 2 iterations, AttractImpl runs for 2, 1 and 0 before reaching -1, so each cycle
            // makes three wiggles. Its end action calls Attract again.
            AttractImpl(this, angle, actualDelaySpan, 2, () => Attract(angle, delay, additionalDelay));
        }

        private static void AttractImpl(Control control, Angle angle, TimeSpan delay, int iterations, Action endAction)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            if (iterations < 0)
            {
                endAction();
                return;
            }
            // Each wiggle tilts to the negative angle in 100 ms and returns to zero in 100 ms.
            // Only the first wiggle of a cycle uses the delay; the recursive calls pass zero.
            control.RotateTo(Angle.FromRadians(-angle.Radians), delay, TimeSpan.FromMilliseconds(100), null, () =>
            {
                control.RotateTo(Angle.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(100), null, () => AttractImpl(control, angle, TimeSpan.Zero, iterations - 1, endAction), new CubicEase(EasingMode.EaseIn));
            }, new CubicEase(EasingMode.EaseIn));
        }

        /// <summary>
        /// Fraction of the progress ring to draw. Values of 0 or below draw no ring.
        /// </summary>
        public float PercentComplete { get; set; }

        public override void StopAnimation()
        {
            base.StopAnimation();
            // Also stops the press animation. _animationScale keeps its last value, and Update
            // still applies it to the overlay.
            _tappedAnimation.Stop();
            Opacity = 1f;
            Rotation = Angle.Zero;
        }

        public override bool HitTest(Vector2 point)
        {
            var renderBounds = RenderBounds;
            var delta = point - renderBounds.Center.ToVector2();
            float distanceSquared = delta.LengthSquared();
            // Hit testing uses a circle, not the rectangle, comparing squared distances. For
            // example, width 80, Scale.X 1 and HitTestScale 2 give radius 80, so a point 60 units
            // from the centre hits (3600 <= 6400).
            float radius = renderBounds.Width * 0.5f * Scale.X * HitTestScale;
            return distanceSquared <= (radius * radius);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (_tappedAnimation.IsRunning)
            {
                _tappedAnimation.Update(gameTime);
                _animationScale = _tappedAnimation.Value;
            }
            // The overlay scale is copied only when it differs, so it also follows the value left
            // behind after the press animation ends.
            if (_overlayImage.Scale.X != _animationScale)
            {
                _overlayImage.Scale = new Vector2(_animationScale);
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }
            base.Draw(context, gameTime);
            if (Opacity > 0f)
            {
                var image = Image;
                if (image != null)
                {
                    // Opacity is applied here and again in the DrawTexture call, so the image
                    // alpha scales with Opacity squared: 0.5 gives 0.25.
                    var color = ForegroundColor * Opacity;
                    var renderBounds = RenderBounds;
                    // Uniform fit-inside scale. For example, bounds 100x80 and a 200x100 image
                    // give min(0.5, 0.8) = 0.5, which is then multiplied by the press scale.
                    var scale = new Vector2(Math.Min((float)renderBounds.Width / (float)image.Width,
                        (float)renderBounds.Height / (float)image.Height));
                    scale *= _animationScale;
                    var center = RenderBounds.Center.ToVector2();
                    context.DrawTexture(image, center, color * Opacity, Angle.Zero, Origin.Center, scale);
                    if (PercentComplete > 0f)
                    {
                        // Each arc texture is drawn rotated in 10-degree steps. PercentComplete
                        // 0.5 gives 18 - 1 = 17 arcs at 0 to 160 degrees. Below 2/36 (about 0.056)
                        // the count is 0 or -1, so no arcs are drawn.
                        int arcCount = (int)(36f * PercentComplete) - 1;
                        var angle = Angle.Zero;
                        var angleIncrement = Angle.FromDegrees(10);
                        for (int i = 0; i < arcCount; i++)
                        {
                            context.DrawTexture(Theme.ProgressArcTexture, center, Color.White * Opacity, angle,
                                Origin.Center, scale); 
                            angle += angleIncrement;
                        }
                        if (arcCount >= 1)
                        {
                            // Draws one more arc at 0 degrees whenever at least one arc was drawn.
                            context.DrawTexture(Theme.ProgressArcTexture, center, Color.White * Opacity, Angle.Zero,
                                Origin.Center, scale);
                        }
                        if (arcCount > 1)
                        {
                            // Steps back from the angle past the loop, so this redraws the last
                            // looped arc. With 17 arcs that is 160 degrees.
                            angle -= angleIncrement;
                            context.DrawTexture(Theme.ProgressArcTexture, center, Color.White * Opacity, angle,
                                Origin.Center, scale);
                        }
                    }
                }
            }
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.CapturePointer(int pointerId)
        {
            CapturePointer(pointerId);
        }

        void ITapGestureDelegate.ReleasePointer(int pointerId)
        {
            ReleasePointer(pointerId);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
            if (AnimatePressedAction)
            {
                // Starts from the current scale, not from 1, so a press that interrupts the
                // release animation continues smoothly from where it is.
                _tappedAnimation.Start(_animationScale, 0.9f, TimeSpan.Zero, TimeSpan.FromMilliseconds(100));
            }
            BeginTapAction?.Invoke();
        }

        void ITapGestureDelegate.OnEndGesture()
        {
            if (AnimatePressedAction)
            {
                _tappedAnimation.Start(_animationScale, 1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(50));
            }
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            TappedAction?.Invoke();
        }

        public virtual void ApplyThemeMode()
        {
            // Checked because theme changes can arrive before Load has created the caption.
            if (_caption != null)
            {
                _caption.ForegroundColor = Theme.NormalTextColor;
            }
        }
    }
}
