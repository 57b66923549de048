using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Sprite with an extra animated offset drawn on top of Position, used for the fall and spin
	/// effects.
	/// </summary>
	public class CollectibleSprite : NorreTo.Game.Sprite
	{
		#region Private members

		private TextureAsset _texture;
		private Vector2 _translation;
		private Vector2Animation _translateDeltaAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a Sprite instance.
		/// </summary>
		public CollectibleSprite() : this(null) { }

		/// <summary>
		/// Constructs a sprite with the specified texture.
		/// </summary>
		/// <param name="texture">The texture to initially assign to the sprite.</param>
		public CollectibleSprite(TextureAsset texture)
		{
			// Draw scale and origin are only computed when Texture, Size or Origin is set
			// afterwards.
			_texture = texture;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the TextureAsset that contains the sprite graphic.
		/// </summary>
		public TextureAsset Texture
		{
			get { return _texture; }
			set { _texture = value; this.UpdateDrawParameters(); }
		}

		/// <summary>
		/// Gets or sets the size of the sprite.
		/// </summary>
		public override Size Size
		{
			get
			{
				return base.Size;
			}
			set
			{
				base.Size = value;
				this.UpdateDrawParameters();
			}
		}

		/// <summary>
		/// Gets or sets the sprite origin as an offset normalized relative to the object bounding box.
		/// </summary>
		public override Origin Origin
		{
			get
			{
				return base.Origin;
			}
			set
			{
				base.Origin = value;
				this.UpdateDrawParameters();
			}
		}

		/// <summary>
		/// Gets the translation of the sprite about its origin.
		/// </summary>
		public Vector2 Translation
		{
			get { return _translation; }
		}

		/// <summary>
		/// Gets a value indicating whether the collectible is falling.
		/// </summary>
		public Boolean IsFalling { get; private set; }

		#endregion

		#region Private Methods

		/// <summary>
		/// Gets or sets the calculated scale required to fit the texture within it's target bounds inclusively.
		/// </summary>
		protected Vector2 TextureDrawScale { get; private set; }

		/// <summary>
		/// Gets or sets the calculated drawing origin in texture byte coordinates.
		/// </summary>
		protected Vector2 TextureDrawOrigin { get; private set; }

		/// <summary>
		/// Scales uniformly by the smaller ratio. For example, a 100x50 size on a 200x200 texture
		/// gives min(0.5, 0.25) = 0.25 on both axes. With no texture, the previous values are kept.
		/// </summary>
		private void UpdateDrawParameters()
		{
			// Fit the texture within the sprite bounds, maintaining aspect.
			var texture = this.Texture;
			if (texture != null)
			{
				this.TextureDrawScale = new Vector2(Math.Min((float)Size.Width / (float)texture.Width, (float)Size.Height / (float)texture.Height));
				// Turns the normalized origin into texture pixels. For example, (0.5, 0.5) on a
				// 64x32 texture gives (32, 16).
				this.TextureDrawOrigin = new Vector2(this.Origin.X * texture.Width, this.Origin.Y * texture.Height);
			}
		}

		#endregion

		#region Protected overrides

		/// <summary>
		/// Advances the state of animations of the collectible.
		/// </summary>
		/// <param name="gameTime">The current game time.</param>
		protected override void Update(GameTime gameTime)
		{
			// Call into the base.
			base.Update(gameTime);

			// If we can animate the state of the sprite and have a runnable animation, then update.
			if (_translateDeltaAnimation.IsRunning)
			{
				_translateDeltaAnimation.Update(gameTime);
				// Copied only while running, so after the animation ends the last offset stays
				// until StopAnimation clears it.
				_translation = _translateDeltaAnimation.Value;
			}
		}

		/// <summary>
		/// Draws the collectible sprite.
		/// </summary>
		/// <param name="context">The XNA draw context.</param>
		/// <param name="gameTime">The current game time.</param>
		protected override void Draw(DrawContext context, GameTime gameTime)
		{
			if (this.IsVisible && this.Texture != null)
			{
				// The offset adds to Position, and the fit scale multiplies the sprite's own Scale
				// per axis.
				context.DrawTexture(this.Texture, this.Position + _translation, this.Color * Opacity,
					this.Rotation, this.TextureDrawOrigin, this.Scale * this.TextureDrawScale, FlipOptions.None);
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Translates the sprite from an absolute delta.
		/// </summary>
		/// <param name="toDelta">The absolute translation endpoint to animate to.</param>
		/// <param name="fromDelta">The absolute translation startpoint to animate from.</param>
		/// <param name="delay">The delay before animation start.</param>
		/// <param name="duration">The duration of the animation.</param>
		/// <param name="startAction">An action to invoke when the animation begins or null.</param>
		/// <param name="endAction">An action to invoke when the animation ends or null.</param>
		/// <param name="ease">The easing function or null.</param>
		/// <param name="loop">True to loop the animation.</param>
		public void TranslateFromDelta(Vector2 fromDelta, Vector2 toDelta, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, Boolean loop = false)
		{
			_translateDeltaAnimation.EasingFunction = ease != null ? ease : new CubicEase(EasingMode.EaseOut);
			_translateDeltaAnimation.Loop = loop;
			_translateDeltaAnimation.Start(fromDelta, toDelta, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Translates the sprite from the current sprite delta.
		/// </summary>
		/// <param name="toDelta">The absolute translation endpoint to animate to.</param>
		/// <param name="delay">The delay before animation start.</param>
		/// <param name="duration">The duration of the animation.</param>
		/// <param name="startAction">An action to invoke when the animation begins or null.</param>
		/// <param name="endAction">An action to invoke when the animation ends or null.</param>
		/// <param name="ease">The easing function or null.</param>
		/// <param name="loop">True to loop the animation.</param>
		public void TranslateToDelta(Vector2 toDelta, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, Boolean loop = false)
		{
			_translateDeltaAnimation.EasingFunction = ease != null ? ease : new CubicEase(EasingMode.EaseOut);
			_translateDeltaAnimation.Loop = loop;
			// Starts from the current offset, so a retarget continues smoothly from wherever the
			// sprite is.
			_translateDeltaAnimation.Start(_translation, toDelta, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Stops any currently running animation and set the animated state to its origin.
		/// Derived classes should override this method and set their additional animatable attributes to their default value.
		/// </summary>
		public override void StopAnimation()
		{
			// Call into the base.
			base.StopAnimation();

			// Reset rotation.
			this.Rotation = Angle.Zero;

			// Reset scale.
			this.Scale = Vector2.One;

			// Stop animation.
			_translateDeltaAnimation.Stop();
			// Cleared after stopping, or the last animated offset would keep shifting the drawing.
			_translation = Vector2.Zero;
			this.IsFalling = false;
		}

		/// <summary>
		/// Animates the collectible to fall from its position to the specified location.
		/// </summary>
		/// <param name="fallToPosition">The location to fall to.</param>
		/// <param name="speedMultiplier">The multiplier applied to the animation duration.</param>
		public void FallTo(Vector2 fallToPosition, Double speedMultiplier = 1.0)
		{
			// Cleared by the vertical animation's end action or by StopAnimation.
			this.IsFalling = true;
			// Start the horizontal translation animation.
			var currentPosition = this.Position;
			// All three animations share one duration so they finish together. A speedMultiplier
			// of 2 gives 1000 ms, so larger values are slower. Horizontal movement goes through
			// the offset, vertical movement through Position.
			this.TranslateFromDelta(Vector2.Zero, new Vector2(fallToPosition.X - currentPosition.X, 0.0f), TimeSpan.Zero, TimeSpan.FromMilliseconds(500 * speedMultiplier), null, null, new CubicEase(EasingMode.None));

			// Start the scale animation.
			this.ScaleFrom(Vector2.One, new Vector2(0.5f), TimeSpan.Zero, TimeSpan.FromMilliseconds(500 * speedMultiplier), null, null, new CubicEase(EasingMode.EaseIn));

			// Start the vertical translation animation.
			this.TranslateFrom(currentPosition, new Vector2(currentPosition.X, fallToPosition.Y), TimeSpan.Zero, TimeSpan.FromMilliseconds(500 * speedMultiplier), null, () =>
			{
				// Hide the collectible.
				this.IsVisible = false;

				// Reset the scale and rotation.
				this.Scale = Vector2.One;
				this.Rotation = Angle.Zero;
				// Only the vertical animation has an end action, so it marks the end of the whole
				// fall.
				this.IsFalling = false;
			}, new BackEase(EasingMode.EaseIn));
		}

		/// <summary>
		/// Spins the collectible by repeatedly shrinking its horizontal scale to 0.25 and restoring it.
		/// </summary>
		public void Spin()
		{
			// One cycle is two 60 ms halves, 120 ms in all. Each half starts the next from its end
			// action, so the spin repeats with no end condition of its own.
			var halfDuration = TimeSpan.FromMilliseconds(60);
			ScaleFrom(Vector2.One, new Vector2(0.25f, 1.0f), TimeSpan.Zero, halfDuration, null, () =>
			{
				ScaleFrom(new Vector2(0.25f, 1.0f), Vector2.One, TimeSpan.Zero, halfDuration, null, () =>
				{
					Spin();
				}, new CubicEase(EasingMode.None));
			}, new CubicEase(EasingMode.None));
		}
		#endregion
	}
}
