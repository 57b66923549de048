using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MatchSolitaire.Model;

namespace MatchSolitaire.View
{
	/// <summary>
	/// Tutorial hand that animates a tap or a card drag. It can carry a copy of a card view, drawn
	/// beneath the finger while dragging.
	/// </summary>
	public sealed class FingerSprite : Sprite
	{
		public FingerSprite()
		{
			_gameTimer = new GameTimer();
			_tapOpacity = 1;
			_tapScale = Vector2.One;
			// Starts with a placeholder card so CloneCardView always has a card to compare
			// against.
			_draggingCardView = new CardView(new Card(CardSuit.Diamonds, CardValue.Ace, CollectibleId.None));
		}

		private ThemeManager Theme { get { return ThemeManager.Instance; } }

		public override void Load()
		{
			base.Load();
            _fingerTexture = Theme.FingerUpTexture;
		}

        protected override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

            // Update the timer.
            _gameTimer.Update(gameTime);

            // Update the translation animation.
            if (_translateDeltaAnimation.IsRunning)
            {
                _translateDeltaAnimation.Update(gameTime);
                _translation = _translateDeltaAnimation.Value;

                // If dragging a card, propagate the movement to the drag card.
                if (_isDraggingCard)
                {
                    // The card follows the finger only while the translation animation runs. Once
                    // it stops, the card keeps its last position.
                    _draggingCardView.Position = this.Position + _translation + CardOffset;
                }
            }

            // Update the tap scale animation.
            if (_tapScaleAnimation.IsRunning)
            {
                _tapScaleAnimation.Update(gameTime);
                _tapScale = _tapScaleAnimation.Value;
            }

            // Update the tap opacity animation.
            if (_tapOpacityAnimation.IsRunning)
            {
                _tapOpacityAnimation.Update(gameTime);
                _tapOpacity = _tapOpacityAnimation.Value;
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
		{
            // Nothing is drawn until Load has supplied a texture.
            if (_fingerTexture == null)
            {
                return;
            }

            var finalPosition = this.Position + _translation;

            // Draw the movable card in the background if necessary.
            if (_draggingCardView != null && _draggingCardView.IsVisible)
            {
                // Drawn first so the finger appears on top of the card.
                _draggingCardView.InternalDraw(context, gameTime);
            }

            // Draw the tap image.
            if (_showTapTexture)
            {
                var tapOrigin = new Vector2(40, 40);
                // Anchored at Position, not finalPosition, so the tap circle marks the start point
                // even while the finger is offset.
                context.DrawTexture(Theme.FingerTapTexture, this.Position, Color.White * _tapOpacity, Angle.Zero, tapOrigin, this.Scale * _tapScale);
            }

            // Draw the finger image.
            var origin = new Vector2(25, 25);
            context.DrawTexture(_fingerTexture, finalPosition, this.Color, Angle.Zero, origin, this.Scale);

		}

		public void CloneCardView(CardView cardView)
		{
			// Only suit and value are compared. A card with the same face but a different
			// collectible keeps the existing clone.
			if (_draggingCardView.Card.Suit != cardView.Card.Suit || _draggingCardView.Card.Value != cardView.Card.Value)
			{
				// Reinitialize the drag card if a new card is to be dragged.
				_draggingCardView.Clone(cardView);
			}
			else
			{
				// Just copy the size if it's the same card.
				_draggingCardView.Size = cardView.Size;
			}
		}

		public void StartTapAnimation()
		{
			StartTapAnimation1();
		}

		private void StartTapAnimation1()
		{
			// Clears the previous loop, its timers and the drag card, so callbacks from an older
			// animation can't switch textures during this one.
			StopAnimation();

			var tapTime = TimeSpan.FromMilliseconds(500);

            // Hide the drag card.
            _draggingCardView.IsVisible = false;

            // Move to the start location if necessary. 
            if (_translation != Vector2.Zero)
            {
                // Only the return to the origin uses this 250 ms move. It runs once and is not
                // part of the loop below.
                TranslateToDelta(Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, null, new CubicEase(EasingMode.EaseOut));
            }

			var animation = new Animation();
            animation.Add(action => 
            {
                // Shrink/expand the tap circle.
                _tapScaleAnimation.EasingFunction = new CubicEase(EasingMode.EaseOut);
                // The first callback runs when the scale ends and the second when it starts,
                // matching the Start(from, to, delay, duration, end, start) order.
                _tapScaleAnimation.Start(Vector2.Zero, new Vector2(0.7f), TimeSpan.Zero, tapTime, () =>
                {
                    // Hide the tap texture when its scale animation completes.
                    _showTapTexture = false;
                    action();
                },
                () =>
                {
                    // Switch to finger down texture when its scale animation starts.
                    _fingerTexture = Theme.FingerDownTexture;
                    _showTapTexture = true;
                });

                // Fade out the tap circle.
                _tapOpacityAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
                _tapOpacityAnimation.Start(1, 0, TimeSpan.Zero, tapTime);
            });
            animation.Add(action =>
            {
                // Pause a little then switch to finger up texture.
                _gameTimer.DelayMilliseconds(1.25 / 4.0 * 1000, () => 
                {
                    _fingerTexture = Theme.FingerUpTexture;
                    action();
                });
           });
           animation.AndThen();
		    animation.Add(action =>
           {
               // Pause a little then return to the beginning.
               _gameTimer.DelayMilliseconds(1.25 / 4.0 * 1000, action);
            });
            // Repeats until StopAnimation or another Start* call replaces it.
            animation.Loop(true);
            animation.Start();
            _currentAnimation = animation;
        }
        private void StartTapAnimation2()
        {
            StopAnimation();

            var tapTime = TimeSpan.FromMilliseconds(500);

            // Hide the drag card.
            _draggingCardView.IsVisible = false;

            // Move to the start location if necessary. 
            if (_translation != Vector2.Zero)
            {
                TranslateToDelta(Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, null, new CubicEase(EasingMode.EaseOut));
            }

			var animation = new Animation();
            animation.Add(action => 
            {
                // Shrink/expand the tap circle.
                _tapScaleAnimation.EasingFunction = new CubicEase(EasingMode.EaseOut);
                _tapScaleAnimation.Start(Vector2.Zero, new Vector2(0.7f), TimeSpan.Zero, tapTime, () =>
                {
                    // Hide the tap texture when its scale animation completes.
                    _showTapTexture = false;
                    action();
                },
                () =>
                {
                    // Switch to finger down texture when its scale animation starts.
                    _fingerTexture = Theme.FingerDownTexture;
                    _showTapTexture = true;
                });

                // Fade out the tap circle.
                _tapOpacityAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
                _tapOpacityAnimation.Start(1, 0, TimeSpan.Zero, tapTime);
            });
            animation.Add(action =>
            {
                // Move down at the end of the tap animation.
                _translateDeltaAnimation.EasingFunction = new CubicEase(EasingMode.None);
                _translateDeltaAnimation.Start(Vector2.Zero, new Vector2(0, 50), TimeSpan.FromMilliseconds(125), TimeSpan.FromMilliseconds(125 + 500), action,
                    () =>
                    {
                        // Switch to finger up texture when the move down animation starts.
                        _fingerTexture = Theme.FingerUpTexture;
                    });
            });
		    animation.AndThen();
		    animation.Add(action =>
            {
                // Move back up to the beginning.
                _translateDeltaAnimation.EasingFunction = new CubicEase(EasingMode.None);
                _translateDeltaAnimation.Start(new Vector2(0, 50), Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(562.5), action);
            });
            animation.Loop(true);
            animation.Start();
            _currentAnimation = animation;
        }
		public void StartDragAnimation(double speedMultiplier = 1.5)
		{
			var tapTime = TimeSpan.FromMilliseconds(500);

			StopAnimation();

			// The copied card is translucent so it reads as a ghost of the real card.
			_draggingCardView.Opacity = 0.4f;
            _showTapTexture = false;

			var animation = new Animation();
            animation.Add(action =>
            {
                // Move the card and the finger to the drag offset.
                _translateDeltaAnimation.EasingFunction = new CubicEase(EasingMode.None);
                // speedMultiplier stretches every duration, so larger values are slower. With the
                // default 1.5, the drag takes 750 ms and the return takes 375 ms.
                _translateDeltaAnimation.Start(Vector2.Zero, DragToOffset, TimeSpan.FromMilliseconds(0 * speedMultiplier), TimeSpan.FromMilliseconds(500 * speedMultiplier), 
                    action, 
                    () =>
                   {
                       // Start by moving the card and the finger.
                       _fingerTexture = Theme.FingerDownTexture;
                       // Update moves the drag card only while this flag is set, so the card
                       // appears only once the drag actually starts.
                       _isDraggingCard = true;

                       _draggingCardView.IsVisible = true;
                   });
            });

            animation.AndThen();

            animation.Add(action =>
            {
                // Switch to finger up texture when starting the move back animation.
                _fingerTexture = Theme.FingerUpTexture;

                // Set the "draggingCard" bool to false when we start moving the hand.
                _isDraggingCard = false;

                // Move the hand back to the start.
                _translateDeltaAnimation.EasingFunction = new CubicEase(EasingMode.None);
                _translateDeltaAnimation.Start(DragToOffset, Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(250 * speedMultiplier), action);
            });
            animation.Loop(true);
            animation.Start();
            _currentAnimation = animation;
		}

		public void TranslateFromDelta(Vector2 fromDelta, Vector2 toDelta, TimeSpan delay, TimeSpan duration, System.Action startAction = null, System.Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
            _translateDeltaAnimation.EasingFunction = ease ?? (new CubicEase(EasingMode.EaseOut));
			// Loop is stored on the shared translation animation and stays in effect for later
			// starts that don't assign it.
			_translateDeltaAnimation.Loop = loop;
            _translateDeltaAnimation.Start(fromDelta, toDelta, delay, duration, endAction, startAction);
		}

		public void TranslateToDelta(Vector2 toDelta, TimeSpan delay, TimeSpan duration, System.Action startAction = null, System.Action endAction = null, IEasingFunction ease = null, bool loop = false)
		{
            _translateDeltaAnimation.EasingFunction = ease ?? (new CubicEase(EasingMode.EaseOut));
			_translateDeltaAnimation.Loop = loop;
            // Starts from the current translation, so a call made mid-animation continues from
            // where the finger is instead of jumping.
            _translateDeltaAnimation.Start(_translation, toDelta, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Translation is not reset here, so the finger keeps its current offset. The tap animation
		/// moves it back itself.
		/// </summary>
		public override void StopAnimation()
		{
			base.StopAnimation();
			if (_currentAnimation != null)
			{
				_currentAnimation.Stop();
				_currentAnimation = null;
			}
            _translateDeltaAnimation.Stop();
	        _tapOpacityAnimation.Stop();
            _tapScaleAnimation.Stop();

			_gameTimer.Clear();

		    if (_draggingCardView != null)
		    {
		        _draggingCardView.IsVisible = false;
		    }
		}

		public Vector2 DragToOffset;
		public Vector2 CardOffset;

		// For translation animation.
        private Vector2Animation _translateDeltaAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
        private Vector2 _translation;

		// For tap animation.
        private Vector2 _tapScale;
        private Vector2Animation _tapScaleAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
        private float _tapOpacity;
        private FloatAnimation _tapOpacityAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        private GameTimer _gameTimer;
        private TextureAsset _fingerTexture;

		private bool _showTapTexture;

		private CardView _draggingCardView;
		private bool _isDraggingCard;

		private Animation _currentAnimation;
	}
}
