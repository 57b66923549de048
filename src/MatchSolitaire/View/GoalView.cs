/*
 * Draws a goal badge: a goal texture, or else a fan of small match cards, next to a circle holding
 * a counter. ResetGoalCount sets the counter at once. QueueGoalCount shows a value after a delay,
 * and the GameTimer then pops queued values and pops each one in with a vertical scale animation.
 * Update must run every frame to drive both the timer and that animation. Taps reach TappedAction
 * through a TapGestureRecognizer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
	public sealed class GoalView : Control, ITapGestureDelegate
	{
		public System.Action TappedAction;
		/// <summary>
		/// The number of cards in the fan; zero or less draws none.
		/// </summary>
		public int MatchSize;
	    /// <summary>
	    /// When this is above 1, the fan cycles through this many suits, starting from SingleSuit.
	    /// </summary>
	    public int SuitCount = 1;
        public CardSuit SingleSuit;

		public NorreTo.Game.TextureAsset GoalTexture;

		public GoalView()
		{
			_gameTimer = new GameTimer();
			_counterQueue = new Queue<int>();
			this.HitTestVisible = true;
            _tapRecognizer = new TapGestureRecognizer(this);
		}

		public override void Load()
		{
			base.Load();

			_goalCountDrawInfo = new TextDrawInfo(Theme.LargeFont) { Text = "0" };
		}

		private ThemeManager Theme { get { return ThemeManager.Instance; } }

		/// <summary>
		/// Drops queued values and pending timer callbacks, so no delayed value can overwrite this
		/// one, and shows it at full scale right away.
		/// </summary>
		public void ResetGoalCount(int value)
		{
			_gameTimer.Clear();
			_counterQueue.Clear();

			_goalCount = value;
			_goalCountDrawInfo.Text  = value.ToString(CultureInfo.InvariantCulture);
			_counterScaleAnimation.Stop();
			_counterScale = Vector2.One;
		}

		/// <summary>
		/// _goalCount changes now, but the display changes only once the delay has passed. Each
		/// callback pops the oldest queued value, whichever call scheduled it.
		/// </summary>
		public void QueueGoalCount(int value, TimeSpan delay)
		{
			_goalCount = value;
			_counterQueue.Enqueue(value);
			_gameTimer.Delay(delay, this.DequeueGoalCount);
		}

		private void DequeueGoalCount()
		{
			if (_counterQueue.Count > 0)
			{
				var value = _counterQueue.Dequeue();
				_goalCountDrawInfo.Text  = value.ToString(CultureInfo.InvariantCulture);

				// Animate counter scale from 0 to 1.
				_counterScaleAnimation.Start(0, 1, TimeSpan.Zero, TimeSpan.FromMilliseconds(200), () =>
				{
					_counterScale = Vector2.One;
				});
			}
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			_gameTimer.Update(gameTime);

            if (_counterScaleAnimation.IsRunning)
            {
                _counterScaleAnimation.Update(gameTime);
                // Only the vertical axis animates, so the digits grow from a flat line to full
                // height over 200 ms.
                _counterScale = new Vector2(1, _counterScaleAnimation.Value);
            }
		}

		public override void Draw(DrawContext context, GameTime gameTime)
		{
			if (!Visible) return;

			base.Draw(context, gameTime);

			var origin = new Vector2(0.5f);

			// The accent color (either dark or light).
			var frameColor = Theme.Mode == ThemeMode.Dark ? Theme.CurrentDeckTheme.DarkLightColor : Theme.CurrentDeckTheme.LightLightColor;

			// Draw goal texture if necessary
			if(GoalTexture != null)
			{
				context.DrawTexture(GoalTexture, new Vector2(40, 70), Color.White, Angle.Zero, Origin.BottomCenter, new Vector2(0.3f));
			}
			// Draw bouncing match cards (in reverse order for proper overlap).
			else if (MatchSize > 0)
			{
				// For MatchSize 3 the anchor is (30, 0). Card 2 goes to (2, 20) at -30°, card 1 to
				// (14, 8) at -15°, and card 0 to (30, 0) at 0°. Card 0 is drawn last, so it lies
				// on top.
				var drawPosition = new Vector2(20 + 5 * (MatchSize - 1), 0);
				Angle rotation = Angle.Zero;
				for (int k = MatchSize - 1; k >= 0; k--)
				{
					SuitColor suitColor;
					if(SuitCount > 1)
					{
						// & 3 wraps the index into the four suit colors. With SuitCount 2 and
						// SingleSuit at index 3, card 0 uses 3 and card 1 wraps to 0.
						suitColor = Theme.CurrentDeckTheme.SuitColors[((k % SuitCount) + (int)SingleSuit) & 3];
					}
					else
					{
						suitColor =  Theme.CurrentDeckTheme.SuitColors[(int)SingleSuit];
					}
					var accentColor = Theme.Mode == ThemeMode.Dark ? suitColor.DarkBaseColor : suitColor.LightBaseColor;

					// The 0.5 vector named origin is passed as the scale argument, both here and
					// for the goal circle.
					DrawMatchCard(context, drawPosition + new Vector2( (-18 + 2*k) * k, (6 + 2*k) * k),
						origin,
						rotation + Angle.FromDegrees(-15 * k),
						accentColor, frameColor);
				}
			}

			context.DrawTexture(Theme.GoalCircleTexture, new Vector2(29.5f, 40), frameColor, Angle.Zero, Origin.MiddleLeft, origin);
			context.DrawText(_goalCountDrawInfo, new Vector2(51.5f, 40), Theme.NormalTextColor, Origin.Center, _counterScale);
		}

		void DrawMatchCard(DrawContext context, Vector2 position, Vector2 scale, Angle rotation, Color accentColor, Color frameColor)
		{
			// Only the card colors are multiplied by Opacity; the circle and the counter text are
			// not.
			context.DrawTexture(Theme.GoalCardBackgroundTexture, position, accentColor * Opacity, rotation, NorreTo.Game.Origin.TopLeft, scale);
			context.DrawTexture(Theme.GoalCardFrameTexture, position, frameColor * Opacity, rotation, NorreTo.Game.Origin.TopLeft, scale);
		}

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // All pointer input goes to the recognizer, which calls back through the
            // ITapGestureDelegate members below.
            return _tapRecognizer.HandlePointerEvent(e);
        }

		#region ITapGestureDelegate

		void ITapGestureDelegate.CapturePointer(int pointerId)
		{
			this.CapturePointer(pointerId);
		}

		void ITapGestureDelegate.ReleasePointer(int pointerId)
		{
			this.ReleasePointer(pointerId);
		}

		void ITapGestureDelegate.OnBeginGesture()
		{
		}

		void ITapGestureDelegate.OnEndGesture()
		{
		}

		void ITapGestureDelegate.OnTapped(TappedEventArgs e)
		{
			if (this.TappedAction != null)
			{
				this.TappedAction();
			}
		}

		#endregion

		private TextDrawInfo _goalCountDrawInfo;
		private GameTimer _gameTimer;
        private FloatAnimation _counterScaleAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseIn));
        private Vector2 _counterScale = Vector2.One;
        private Queue<int> _counterQueue;
		private int _goalCount;
        private TapGestureRecognizer _tapRecognizer;
	}
}
