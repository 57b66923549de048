using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
	/// <summary>
	/// Visually represents a card.
	/// </summary>
	public sealed class CardView : Sprite
	{
		/// <summary>
		/// The fixed seed gives the same run of timing variances on every launch, and all card
		/// views share this one generator.
		/// </summary>
		private readonly static FastRandom _Random = new ViewModel.FastRandom(87753);

		private Card _card;
		private Vector2 _translation;

		// Move Transition
		private Vector2Animation _translateDeltaAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));

		// Flip animation
		private Vector2 _flipScale = Vector2.One;
		private FlipOptions _spinFlipOptions;
		private FloatAnimation _flipAnimation = new FloatAnimation();

		// Spin animation
		private Vector2 _spinScale = Vector2.One;
		private FloatAnimation _spinAnimation = new FloatAnimation();

		// Collectible
		private TextureAsset _suitTexture;
		private CollectibleTheme _collectibleTheme;

		public bool IsHint;
		// Game logic
		public bool IsDragging;
		public bool ShowSuit;
		public bool ShowShadow;
		/// <summary>
		/// Gets or sets a value that indicates whether the card is a drop target for a dragged card.
		/// </summary>
		public bool IsDropTarget;

		/// <summary>
		/// Gets a value that indicates whether the card's sort order should not be updated when 
		/// the the card view is being dragged.
		/// </summary>
		/// <remarks>
		///	The sort order of a dragged card is normally changed to push it in front of
		///	other cards so that it appears to be dragged over them. There are cases in which
		///	you may prefer not to have the sort order change, such as when transferring a card
		///	to another waste area. Setting this value to <c>TRUE</c> will disable the change in
		///	sort order.
		/// </remarks>
		public bool IsSortOrderLocked;

		/// <summary>
		/// Gets or sets a value that indicates whether the card is falling off the screen after
		/// being locked.
		/// </summary>
		public bool IsFalling;

		/// <summary>
		/// Gets or sets a value that indicates whether the card can be moved or dragged.
		/// </summary>
		public bool IsMovable;

		/// <summary>
		/// Gets or sets a value that indicates whether the card's contents receive input events.
		/// </summary>
		public bool IsEnabled;

		// Dealing
		public bool IsDealing;
		internal bool AnimationIsFaceDown;
		public TimeSpan AnimationDelay;
		public IEasingFunction AnimationEase;
		public TimeSpan FlipDuration;

		// Vibrate animation
		Angle _wobbleRotation;
		FloatAnimation _wobbleRotateAnimation = new FloatAnimation();
		Vector2 _bounceTranslation;
		Vector2Animation _bounceTranslateAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));

		/// <summary>
		/// Indexed by (int)CardSuit, so the order here must match the enum's numeric values; a suit
		/// outside 0..3 throws.
		/// </summary>
		private static readonly string[] SuitNames = new string[]
		{
			LocalizableString.WillLocalize("DIAMONDS"),
			LocalizableString.WillLocalize("SPADES"),
			LocalizableString.WillLocalize("HEARTS"),
			LocalizableString.WillLocalize("CLUBS")
		};

		public static string GetSuitName(CardSuit suit)
		{
			// The key is translated on each call, so a language change shows up on the next
			// lookup.
			return Localization.Translation.Current.GetTranslationOrDefault(
				SuitNames[(int)suit]);
		}

		public CardView(Card card)
		{
			if (card == null)
				throw new ArgumentNullException("card");

			Initialize(card);			
			this.ShowShadow = true;
			IsMovable = true;
			IsEnabled = true;
			// Starting in step with the card keeps Update from firing a flip on the first frame.
			AnimationIsFaceDown = card.IsFaceDown;
		}

		private void Initialize(Card card)
		{
			this._card = card;
			// The suit is also used as the index into the theme's colour and texture arrays, so
			// the same ordering rule applies.
			SuitColor = DeckTheme.SuitColors[(int)card.Suit];
			this._suitTexture = DeckTheme.SuitTextures[(int)card.Suit];
			// Card values start at 1 and sprite arrays at 0; for example, value 1 uses index 0.
			this.SpriteIndex = (int)_card.Value - 1;
			if (card.CollectibleId != CollectibleId.None
				&& Theme.CollectibleThemes.TryGetValue(card.CollectibleId, out var collectibleTheme))
			{
				this.CollectibleTheme = collectibleTheme;
			}
		}

		#region Helper Properties

		private ThemeManager Theme
		{
			get { return ThemeManager.Instance; }
		}

		private CardDeckTheme DeckTheme
		{
			get { return Theme.CurrentDeckTheme; }
		}
		#endregion

		#region Basic Properties

		/// <summary>
		/// Gets the card information underlying the card view.
		/// </summary>
		public Card Card
		{
			get { return this._card; }
		}

		public int SpriteIndex { get; private set; }

		public CollectibleTheme CollectibleTheme
		{
			get => _collectibleTheme;
			set
			{
				_collectibleTheme = value;

				if (value == null)
				{
					// Clearing the theme also clears the model's collectible id. It stops the spin
					// and restores the scale so the card is not left squashed.
					_card.CollectibleId = Model.CollectibleId.None;
					_spinAnimation.Stop();
					_spinScale = Vector2.One;
				}
				else
				{
					_card.CollectibleId = value.CollectibleId;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value that indicates whether the card is
		/// selected.
		/// </summary>
		public bool IsSelected { get; set; }

		/// <summary>
		/// Gets or sets a value that indicates whether the card is
		/// highlighted by the user with the keyboard.
		/// </summary>
		public bool IsHighlighted { get; set; }

		public SuitColor SuitColor { get; set; }

		/// <summary>
		/// Gets a value that indicates whether the card is face down.
		/// </summary>
		public bool IsFaceDown => this._card.IsFaceDown;

		/// <summary>
		/// Gets a value that indicates whether the card is locked in place and
		/// can no longer be moved.
		/// </summary>
		public bool IsLockedInPlace
		{
			get { return _card.IsLockedInPlace; }
		}

		/// <summary>
		/// Gets the center of bounding rectangle of the card.
		/// </summary>
		public Vector2 Center
		{
			get 
			{
				return new Vector2(Position.X + 0.5f * Size.Width, Position.Y + 0.5f * Size.Height);
			}
		}

		/// <summary>
		/// Gets the translation transform used during animation.
		/// </summary>
		public Vector2 Translation
		{
			get { return this._translation; }
		}
		#endregion

		/// <summary>
		/// Clones the other card view.
		/// </summary>
		/// <param name="other">The card view.</param>
		public void Clone(CardView other)
		{
			// The copy gets a fresh Card with no collectible, so it never shares the model object
			// or its collectible id.
			var card = new Card(other.Card.Suit, other.Card.Value, CollectibleId.None);
			Initialize(card);
			this.Size = other.Size;
		}

		protected override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			
			// Animate translation transform
			if (_translateDeltaAnimation.IsRunning)
			{
				_translateDeltaAnimation.Update(gameTime);
				this._translation = this._translateDeltaAnimation.Value;
			}
			
			// Vibrate animation
			if(_wobbleRotateAnimation.IsRunning)
			{
				_wobbleRotateAnimation.Update(gameTime);
				this._wobbleRotation = Angle.FromRadians(_wobbleRotateAnimation.Value);
			}
			if (_bounceTranslateAnimation.IsRunning)
			{
				_bounceTranslateAnimation.Update(gameTime);
				this._bounceTranslation = _bounceTranslateAnimation.Value;
			}

			// Flip animation for dealing face down cards
			if (_flipAnimation.IsRunning)
			{
				_flipAnimation.Update(gameTime);
				// A flip narrows only the width; the height stays at full scale.
				_flipScale = new Vector2(_flipAnimation.Value, 1);				
			}
			else if(_card.IsFaceDown != AnimationIsFaceDown && !IsDealing)
			{
				// Card face down state changed, animate the flip
				Flip(TimeSpan.Zero, TimeSpan.FromMilliseconds(150));			
			}
					
			// Spin animation for collectibles
			if (_spinAnimation.IsRunning)
			{
				_spinAnimation.Update(gameTime);
				_spinScale = new Vector2(_spinAnimation.Value, 1);
			}
		}

		protected override void Draw(DrawContext context, GameTime gameTime)
		{			
			var viewState = new CardViewState
			{
				IsSelected = IsSelected,
				IsHighlighted = IsHighlighted,
				SuitColor = SuitColor,
				IsDropTarget = IsDropTarget,				
				IsEnabled = IsEnabled && IsMovable,
				IsDarkMode = Settings.Instance.DarkMode,				
				IsWild = _card.IsWild,
				IsHint = this.IsHint
			};

			var backgroundColor = DeckTheme.GetBackgroundColor(viewState);
			var suidColor = DeckTheme.GetSuitColor(viewState);
			var suidIconColor = DeckTheme.GetSuitIconColor(viewState);
			var valueColor = suidIconColor;
			var faceColor = DeckTheme.GetFaceColor(viewState);
			var color = DeckTheme.GetTextureTint(viewState);
			var frameColor = DeckTheme.GetFrameColor(viewState);
			
			Origin origin = Origin.Center;

			// Uniform scale is taken from the width ratio only, so height follows width. Example:
			// a card 100 wide with a 200-wide background texture gives 0.5.
			Vector2 scale = new Vector2(
				(float)Size.Width / (float)DeckTheme.BackgroundTexture.Width) * Scale * _flipScale;
						
			Vector2 center = new Vector2(Size.Width / 2, Size.Height / 2);

			// Textures are drawn around their centre, so half the size is added to the top-left
			// Position.
			var screenPosition = Position + _translation + center + _bounceTranslation;
			var rotation = Rotation + _wobbleRotation;

			if (IsSelected && IsHighlighted)
				scale *= 1.05f;

			// The shadow sits 2 units higher and is drawn first, so the card covers it.
			var shadowPosition = screenPosition - new Vector2(0, 2);
			var textureScale = scale;

			if (ShowShadow)
			{

				context.DrawTexture(DeckTheme.ShadowTexture, shadowPosition,
					Color.White * Opacity, rotation, origin, textureScale, FlipOptions.None);
			}
			
			// The back shows while either the model or the animation state is face down, so a deal
			// can keep a face-up card hidden until it flips.
			if (IsFaceDown || AnimationIsFaceDown)
			{
				context.DrawTexture(Theme.CardBackTexture, screenPosition, color * Opacity, rotation, origin, scale, FlipOptions.None);
			}
			else
			{				
				// Layers are drawn back to front: background, suit colour, frame, hint overlay,
				// value, suit icon, then one centre image.
				if (viewState.IsSelected)
				{
					context.DrawTexture(DeckTheme.BackgroundTexture, screenPosition, suidColor * Opacity, rotation, origin, scale, FlipOptions.None);					
				}
				else
				{
					context.DrawTexture(DeckTheme.BackgroundTexture, screenPosition, backgroundColor * Opacity, rotation, origin, scale, FlipOptions.None);

					if (!_card.IsWild)
					{
						context.DrawTexture(DeckTheme.ColorTexture, screenPosition, suidColor * Opacity, rotation, origin, scale, FlipOptions.None);
					}
				}

				if (viewState.IsHighlighted || viewState.IsHint)
				{
					context.DrawTexture(DeckTheme.HighlightFrameTexture, screenPosition, frameColor * Opacity, rotation, origin, scale, FlipOptions.None);
				}
				else
				{
					context.DrawTexture(DeckTheme.FrameTexture, screenPosition, frameColor * Opacity, rotation, origin, scale, FlipOptions.None);
				}

				if (viewState.IsHint)
				{
					context.DrawTexture(DeckTheme.HintOverlayTexture, screenPosition, frameColor * Opacity, rotation, origin, scale, FlipOptions.None);
				}

				context.DrawTexture(DeckTheme.ValueTextures[SpriteIndex], screenPosition, valueColor * Opacity, rotation, origin, scale, FlipOptions.None);
				if (_card.IsWild)
					context.DrawTexture(DeckTheme.WildSuitTexture, screenPosition, color * Opacity, rotation, origin, scale, FlipOptions.None);
				else
					context.DrawTexture(_suitTexture, screenPosition, suidIconColor * Opacity, rotation, origin, scale, FlipOptions.None);

				// Only one centre image is drawn. A collectible takes precedence over blocker,
				// then planter, then the face.
				if (this.CollectibleTheme != null)
				{

					context.DrawTexture(this.CollectibleTheme.PrimaryTexture, screenPosition, color * Opacity,
										rotation, origin, scale * CollectibleTheme.Scale * _spinScale, _spinFlipOptions);
				}
				else if (_card.IsBlocker)
				{
					context.DrawTexture(Theme.BlockerTexture, screenPosition, color * Opacity, rotation, origin, scale * 0.5f, FlipOptions.None);
				}
				else if (_card.IsPlanter)
				{
					context.DrawTexture(Theme.PlanterTexture, screenPosition, color * Opacity, rotation, origin, scale * 0.5f, FlipOptions.None);
				}
				else
				{
					context.DrawTexture(DeckTheme.FaceTextures[SpriteIndex], screenPosition, faceColor * Opacity, rotation, origin, scale, FlipOptions.None);
				}
			}
		}

		public void TranslateFromDelta(
			Vector2 fromDelta, Vector2 toDelta,
			TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_translateDeltaAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_translateDeltaAnimation.Loop = loop;
			// End action is passed before start action, the reverse of this method's parameter
			// order.
			_translateDeltaAnimation.Start(fromDelta, toDelta, delay, duration, endAction, startAction);
		}

		public void TranslateToDelta(
			Vector2 toDelta,
			TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
			_translateDeltaAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_translateDeltaAnimation.Loop = loop;
			_translateDeltaAnimation.Start(_translation, toDelta, delay, duration, endAction, startAction);
		}

		public override void StopAnimation()
		{
			base.StopAnimation();
			_translateDeltaAnimation.Stop();
			_wobbleRotateAnimation.Stop();

			_wobbleRotation = Angle.Zero;

			_bounceTranslateAnimation.Stop();
			_bounceTranslation = Vector2.Zero;

			_flipAnimation.Stop();
			_flipScale = Vector2.One;

			_spinAnimation.Stop();
			_spinScale = Vector2.One;
			_spinFlipOptions = FlipOptions.None;
		}

		public void Vibrate(bool vibrate)
		{
			if (vibrate)
			{
				// With reduced motion no vibration starts, but the stop branch below still runs.
				if(!AccessibilitySettings.Instance.PrefersReducedMotion)
				{
					// Animate vibration
					Wobble();
					Bounce();
				}
			}
			else
			{
				TimeSpan duration = TimeSpan.FromMilliseconds(50);
				// Stopping eases back to rest over 50 ms from the current angle and offset instead
				// of snapping.
				_wobbleRotateAnimation.Start(_wobbleRotation.Radians, 0.0f, TimeSpan.Zero, duration);
				_bounceTranslateAnimation.Start(_bounceTranslation, Vector2.Zero, TimeSpan.Zero, duration);
			}
		}

		public void FallTo(Vector2 fallToPosition, double speedMultiplier = 1.0)
		{
			// Raises the card above its neighbours. Each call adds another 100.
			SortOrder += 100;
			IsFalling = true;
			// The horizontal move is linear, while the vertical move uses its own back easing. The
			// two animations share one duration and together form the arc.
			TranslateToDelta(new Vector2(fallToPosition.X - Position.X, 0)
				, TimeSpan.Zero, TimeSpan.FromMilliseconds(500 * speedMultiplier), null, null
				, new CubicEase(EasingMode.None));
			TranslateTo(new Vector2(Position.X, fallToPosition.Y)
				, TimeSpan.Zero, TimeSpan.FromMilliseconds(500 * speedMultiplier), null, () =>
				{
					IsDragging = false;
					IsFalling = false;
					// Only the vertical animation resets the card, leaving it hidden at the
					// origin.
					Position = Vector2.Zero;
					IsVisible = false;
					Scale = Vector2.One;
					IsSelected = false;
					Rotation = Angle.Zero;
				}, new BackEase(EasingMode.EaseIn));
		}

		public void FlyTo(Vector2 position, double speedMultiplier)
		{
			SortOrder += 100;
			IsFalling = true;
			TranslateToDelta(new Vector2(position.X - Position.X, 0), TimeSpan.Zero, TimeSpan.FromMilliseconds(500 * speedMultiplier), null, null,
				new ExponentialEase(2, EasingMode.EaseOut));
			var easeIn = new CubicBezierEase(0.66f, -0.43f, 0.45f, 0.75f, EasingMode.EaseIn);
			this.TranslateTo(new Vector2(Position.X, position.Y), TimeSpan.Zero, TimeSpan.FromMilliseconds(500 * speedMultiplier), null, () =>
			{
				IsDragging = false;
				IsFalling = false;
				Position = Vector2.Zero;
				IsVisible = false;
				Scale = Vector2.One;
				IsSelected = false;
				Rotation = Angle.Zero;
			}, easeIn);

			// Shrinks to a quarter size while flying.
			this.ScaleTo(new Vector2(0.25f), TimeSpan.Zero, TimeSpan.FromMilliseconds(500 * speedMultiplier), null, null,
				new BackEase(EasingMode.EaseIn));
		}

		private void Wobble()
		{
			var duration = GetDurationWithVariance(25, 5);
			// Swings 0 to 0.03 rad, across to -0.03 over twice the time so the speed stays even,
			// then back to 0. It then calls itself, so it loops until stopped, with a new duration
			// each cycle.
			this._wobbleRotateAnimation.Start(0, 0.03f, TimeSpan.Zero, duration, () =>
			{
				this._wobbleRotateAnimation.Start(0.03f, -0.03f, TimeSpan.Zero, duration + duration, () =>
				{
					this._wobbleRotateAnimation.Start(-0.03f, 0, TimeSpan.Zero, duration, () =>
					{
						this.Wobble(); // loop
					});
				});
			});
		}

		private void Bounce()
		{
			var duration = GetDurationWithVariance(50, 10);
			Vector2 bounceTo = new Vector2(0, -1);
			this._bounceTranslateAnimation.Start(Vector2.Zero, bounceTo, TimeSpan.Zero, duration, () =>
			{
				this._bounceTranslateAnimation.Start(bounceTo, Vector2.Zero, TimeSpan.Zero, duration, () =>
				{
					this.Bounce(); // loop
				});
			});
		}

		private TimeSpan GetDurationWithVariance(double durationMs, double variationMs)
		{
			// Example: durationMs 25, variationMs 5 and NextSingle 0.9 give 25 + 5 × 0.4 = 27 ms.
			return TimeSpan.FromMilliseconds(durationMs + variationMs * (_Random.NextSingle() - 0.5f));
		}

		internal void StartDeal(
			bool faceDown, 
			TimeSpan animationDelay, 
			TimeSpan flipDuration,
			IEasingFunction ease = null)
		{
			// Cancels any pending move or flip. IsDealing keeps Update from auto-flipping while
			// the deal runs.
			this._translateDeltaAnimation.Stop();
			this._flipAnimation.Stop();

			if (faceDown)
				this.AnimationIsFaceDown = true;
			else
				this.AnimationIsFaceDown = _card.IsFaceDown;
			this.IsDealing = true;
			this.AnimationDelay = animationDelay;
			this.FlipDuration = flipDuration;
			this.AnimationEase = ease ?? new CubicEase(EasingMode.EaseOut);
		}

		public void Flip(TimeSpan delay, TimeSpan duration)
		{
			AnimationIsFaceDown = _card.IsFaceDown;
			_flipAnimation.EasingFunction = new CubicEase(EasingMode.EaseOut);
			// The flip starts at half width, not zero, so the new side is visible at once.
			_flipAnimation.Start(0.5f, 1.0f, delay, duration);
		}

		public void SpinCollectible(TimeSpan duration) 
		{
			_spinFlipOptions = FlipOptions.None;
			InternalSpinCollectible(duration);
		}

		void InternalSpinCollectible(TimeSpan duration)
		{
			// Example: duration 1000 ms and NextSingle 0.9 give 500 + 50 × 0.4 = 520 ms per half.
			TimeSpan halfDuration = GetDurationWithVariance(duration.TotalMilliseconds / 2, duration.TotalMilliseconds * 0.05);
			this._spinAnimation.Start(1.0f, 0.1f, TimeSpan.Zero, halfDuration, () =>
			  {
				  // Mirroring at the narrowest point, 0.1 width, makes the second half show the
				  // reverse side. The second half then waits 50 ms before widening again.
				  _spinFlipOptions = _spinFlipOptions != FlipOptions.None ? FlipOptions.None : FlipOptions.FlipHorizontally;
				  _spinAnimation.Start(0.1f, 1.0f, TimeSpan.FromMilliseconds(50), halfDuration, () =>
					{
						InternalSpinCollectible(duration);
					});
			  });
		}
	}
}
