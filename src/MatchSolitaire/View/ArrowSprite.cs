using System;
using System.Linq;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Represents a sprite for for rendering an arrow pointing to an object or location.
    /// </summary>
    public sealed class ArrowSprite : Sprite
    {
        private Vector2 _translation;

        // Move Transition
        private Vector2Animation _translateDeltaAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
        private Animation _currentAnimation;
        private Vector2 _translateBy;

        public ArrowSprite()
        {
        }

        #region Helper Properties

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }
        #endregion

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Animate translation transform
            if (_translateDeltaAnimation.IsRunning)
            {
                _translateDeltaAnimation.Update(gameTime);
                // _translation is written only here, so it keeps its last value after the
                // animation stops; StopAnimation does not reset it.
                this._translation = this._translateDeltaAnimation.Value;        
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            // The pulse is a draw-time offset and never changes Position itself.
            Vector2 position = Position + _translation;
            Vector2 origin = new Vector2(40.0f, 0.0f);
            
            context.DrawTexture(Theme.ArrowTexture, position, Color, Rotation, origin, Scale); 
        }
        
        public void PointAt(Vector2 pointAt)
        {
            // If Position equals pointAt the direction has zero length, so the normalized vector,
            // the rotation and the offset below are all not-a-number.
            Vector2 direction = Vector2.Normalize(Position - pointAt);
            Rotation = Angle.FromVector(direction) - Angle.QuarterCircle;
            // The direction runs from the target back to the arrow, so the negative multiple moves
            // the arrow 20 units toward the target. Example: arrow at (100, 0) and target at (0,
            // 0) give direction (1, 0) and an offset of (-20, 0).
            _translateBy = direction * -20.0f;
        }
        
        public void StartPointAnimation()
        {
            // Stops any earlier pulse first, so two looping animations never drive the same
            // translation at once.
            StopAnimation();

            // Pulsating animation            
            Animation anim = new Animation();
			// The lambdas read _translateBy when each step runs, not when the animation is built,
			// so a later PointAt changes the next cycle's offset. Each cycle moves out over 500 ms
			// and back over 450 ms, both with no easing.
			anim.Add(new AnimationAction(completionAction =>
			{
				_translateDeltaAnimation.EasingFunction = new CubicEase(EasingMode.None);
				_translateDeltaAnimation.Start(Vector2.Zero, _translateBy, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(500), completionAction);    
			}));
			anim.AndThen();
			anim.Add(new AnimationAction(completionAction =>
			{
				_translateDeltaAnimation.EasingFunction = new CubicEase(EasingMode.None);
				_translateDeltaAnimation.Start(_translateBy, Vector2.Zero, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(450), completionAction);
			}));

			// Run the animation forever
			anim.Loop(true);
            anim.Start();  
        
            // Kept so that StopAnimation can stop the endless loop.
            _currentAnimation = anim;
        }

        /// <summary>
        /// Translates the item over time.
        /// </summary>
        /// <param name="fromDelta">The translation from the current position.</param>
        /// <param name="toDelta">The translation to the current translation.</param>
        /// <param name="delay">The delay after which to start the translation.</param>
        /// <param name="duration">The duration over which to perform the translation.</param>
        /// <param name="startAction">An action to execute when the translation starts.</param>
        /// <param name="endAction">An action to execute when the translation completes.</param>
        /// <param name="ease">The easing function to use for the animation.</param>
        /// <param name="loop">True if the animation loops.</param>      
        public void TranslateFromDelta(
            Vector2 fromDelta, Vector2 toDelta, 
            TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            _translateDeltaAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _translateDeltaAnimation.Loop = loop;
            // Start takes the end action before the start action, the reverse of this method's
            // parameter order.
            _translateDeltaAnimation.Start(fromDelta, toDelta, delay, duration, endAction, startAction);         
        }

        /// <summary>
        /// Translates the item over time.
        /// </summary>
        /// <param name="toDelta">The ending translation.</param>
        /// <param name="delay">The delay after which to start the translation.</param>
        /// <param name="duration">The duration over which to perform the translation.</param>
        /// <param name="startAction">An action to execute when the translation starts.</param>
        /// <param name="endAction">An action to execute when the translation completes.</param>
        /// <param name="ease">The easing function to use for the animation.</param>
        /// <param name="loop">True if the animation loops.</param>      
        public void TranslateToDelta(
            Vector2 toDelta,
            TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            _translateDeltaAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _translateDeltaAnimation.Loop = loop;
            // Starting from the current translation lets a new move begin mid-animation without a
            // jump.
            _translateDeltaAnimation.Start(_translation, toDelta, delay, duration, endAction, startAction);         
        }

    	public override void StopAnimation()
    	{
    		base.StopAnimation();
    		if(_currentAnimation != null)
    		{
    			_currentAnimation.Stop();
    			_currentAnimation = null;
    		}
			_translateDeltaAnimation.Stop();
		}
    }
}
