using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Represents an image button with a round hit area that can flash to draw attention.
    /// </summary>
    public class RoundButton : Button
    {
        public RoundButton()
        {
            HitTestShapeIsRound = true;
            HitTestScale = 1f;
        }

        /// <summary>
        /// Gets or sets whether the hit area is the circle in the bounds (scaled by HitTestScale) rather than the bounds.
        /// </summary>
        public bool HitTestShapeIsRound { get; set; }

        public float HitTestScale { get; set; }

        public float BorderWidth { get; set; }

        /// <summary>
        /// Pulses the opacity until the animation is stopped.
        /// </summary>
        public void Flash()
        {
            FadeTo(0.75f, TimeSpan.Zero, TimeSpan.FromMilliseconds(750), null, () =>
            {
                FadeTo(1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(500), null, Flash, new CubicEase(EasingMode.None));
            }, new CubicEase(EasingMode.EaseIn));
        }

        public override void StopAnimation()
        {
            base.StopAnimation();
            Opacity = 1f;
            Scale = Vector2.One;
        }

        public override bool HitTest(Vector2 point)
        {
            if (!HitTestShapeIsRound)
                return base.HitTest(point);

            var bounds = RenderBounds;
            var radius = Math.Min(bounds.Width, bounds.Height) * 0.5f * HitTestScale;
            return (point - bounds.Center.ToVector2()).LengthSquared() <= radius * radius;
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            if (BorderWidth > 0)
            {
                var bounds = RenderBounds;
                var center = bounds.Center.ToVector2();
                var radius = Math.Min(bounds.Width, bounds.Height) * 0.5f;
                var step = Angle.FromDegrees(10);
                for (var angle = Angle.Zero; angle.Radians < MathHelper.TwoPi; angle += step)
                {
                    context.DrawLine(center + radius * new Vector2((float)Math.Cos(angle.Radians), (float)Math.Sin(angle.Radians)), angle + Angle.QuarterCircle + Angle.FromDegrees(5), radius * step.Radians, ForegroundColor, BorderWidth);
                }
            }
        }
    }
}
