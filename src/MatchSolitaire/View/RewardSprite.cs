/*
 * Draws a coin reward that flies from where it sits to a target point while popping in and then
 * shrinking away. The drawn position is the base Position plus an animated offset. FlyTo moves the
 * base position to the target at once and animates the offset from (old position minus target)
 * down to zero, so on screen the coin starts where it was. Update advances that offset animation
 * every frame.
 */
using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class RewardSprite : Sprite
    {
        public TextureAsset Texture;

        private Vector2 _translation = new Vector2();
        /// <summary>
        /// The offset added to the base position, eased by the animation. It keeps its last value
        /// once the animation stops.
        /// </summary>
        private Vector2Animation _translateDeltaAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));

        public RewardSprite(Reward reward)
        {
            // Only coin rewards are supported. Any other reward throws NotSupportedException from
            // the constructor.
            if (reward.IsCoins)
            {
                Texture = Theme.CoinTexture;
                Color = Color.White;
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        private ThemeManager Theme =>
            ThemeManager.Instance;

        public override Vector2 Position
        {
            // Reads include the animated offset, while writes set only the base position. Draw
            // uses the getter, so the coin is drawn at base plus offset.
            get => base.Position + _translation;
            set => base.Position = value;
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (_translateDeltaAnimation.IsRunning)
            {
                _translateDeltaAnimation.Update(gameTime);
                _translation = _translateDeltaAnimation.Value;
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            context.DrawTexture(Texture, 
                Position, 
                Color * Opacity, 
                Rotation,
                Origin, 
                Scale);
        }

        public void FlyTo(Vector2 position, float speedMultiplier = 1f)
        {
            // Example: base (100, 500) and target (300, 50) give a delta of (-200, 450). The base
            // then becomes (300, 50), and the offset eases back to zero, so the coin travels from
            // (100, 500) to (300, 50).
            var translateFromDelta = base.Position - position;
            Position = position;
            TranslateFromDelta(translateFromDelta, Vector2.Zero, TimeSpan.Zero, 
                TimeSpan.FromMilliseconds(1000 * speedMultiplier), null, () => IsVisible = false, new BackEase(EasingMode.EaseIn));
            // The scale pops from zero to the current scale in 250 ms, then shrinks to zero over
            // 1050 ms. That ends at 1300 ms, while the flight ends at 1000 ms and hides the coin.
            // All three times are multiplied by speedMultiplier.
            ScaleFrom(Vector2.Zero, Scale, TimeSpan.Zero, TimeSpan.FromMilliseconds(250 * speedMultiplier), null, () =>
            {
                ScaleTo(Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(1050 * speedMultiplier), null, null,
                    new BackEase(EasingMode.EaseIn));
            }, new CubicEase(EasingMode.EaseIn));
        }

        public void TranslateFromDelta(Vector2 fromDelta, Vector2 toDelta, TimeSpan delay, TimeSpan duration, 
            Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            // A null ease falls back to cubic ease-out.
            _translateDeltaAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _translateDeltaAnimation.Loop = loop;
            // The animation's Start takes the end action before the start action, which is the
            // reverse of this method's parameter order.
            _translateDeltaAnimation.Start(fromDelta, toDelta, delay, duration, endAction, startAction);
        }
    }
}
