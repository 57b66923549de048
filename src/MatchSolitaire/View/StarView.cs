/*
 * Draws a tappable rating star over a circle. Silver and gold fills rise from the bottom in
 * proportion to SilverPercentage and GoldPercentage, with gold drawn over silver, and an outline
 * star goes on top. Taps run TappedAction through a tap recognizer, which also shrinks the view
 * while it is pressed.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using ViewModel = MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
	public sealed class StarView : Control, ITapGestureDelegate
	{
		private TapGestureRecognizer _tapRecognizer;
		/// <summary>
		/// Fill fractions, expected from 0 to 1. A value of 0 or less draws no fill.
		/// </summary>
		public float SilverPercentage;
		public float GoldPercentage;
		public Action TappedAction;

		public StarView()
		{
			HitTestVisible = true;
			_tapRecognizer = new TapGestureRecognizer(this, false);
		}

		private ThemeManager Theme => ThemeManager.Instance;

		public override void Draw(DrawContext context, GameTime gameTime)
		{
			base.Draw(context, gameTime);
			Rectangle bounds = RenderBounds;
			Vector2 center = bounds.Center.ToVector2();
			TextureAsset circleTexture = Theme.ButtonCircleTexture;
			// One uniform scale taken from the smaller ratio keeps the texture's aspect. For
			// example, 100 by 80 bounds over a 200 by 200 texture give 0.4. The backdrop circle is
			// then drawn 1.25 times larger and 3 pixels lower.
			Vector2 textureScale = new Vector2(Math.Min((float)bounds.Width / (float)circleTexture.Width, (float)bounds.Height / (float)circleTexture.Height));
			context.DrawTexture(
				Theme.ButtonCircleTexture,
				center + new Vector2(0, 3),
				Theme.ImageTintColor,
				Angle.Zero,
				Origin.Center,
				textureScale * 1.25f,
				FlipOptions.None);
			if (SilverPercentage > 0)
			{
				// The fill height runs from 7 pixels at a tiny fraction to 7 short of the full
				// height at 1, leaving out 7 rows at each end. For a 114-high texture at 0.5 that
				// is 50 + 7 = 57 rows. The clip rectangle starts at the height minus that, so the
				// fill is taken from the bottom.
				var visibleHeight = (int)((Theme.SolidRatingStarTexture.Height - 14) * SilverPercentage) + 7;
				Rectangle textureClipRect = new Rectangle(0, Theme.RatingStarTexture.Height - visibleHeight, Theme.RatingStarTexture.Width, visibleHeight);
				Color tintColor = ViewModel.Settings.Instance.DarkMode ? Color.Gray : Color.Silver;
				context.DrawTexture(
					Theme.SolidRatingStarTexture,
					new Vector2(center.X, bounds.Bottom),
					tintColor,
					Angle.Zero,
					Origin.BottomCenter,
					textureScale,
					FlipOptions.None,
					textureClipRect);
			}
			if (GoldPercentage > 0)
			{
				var visibleHeight = (int)((Theme.GoldRatingStarTexture.Height - 14) * GoldPercentage) + 7;
				Rectangle textureClipRect = new Rectangle(0, Theme.RatingStarTexture.Height - visibleHeight, Theme.RatingStarTexture.Width, visibleHeight);
				Color tintColor = Theme.ImageTintColor;
				context.DrawTexture(
					Theme.GoldRatingStarTexture,
					new Vector2(center.X, bounds.Bottom),
					tintColor,
					Angle.Zero,
					Origin.BottomCenter,
					textureScale,
					FlipOptions.None,
					textureClipRect);
			}
			context.DrawTexture(
				Theme.RatingStarTexture,
				center,
				Theme.NormalTextColor,
				Angle.Zero,
				Origin.Center,
				textureScale, FlipOptions.None);
		}

		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			return _tapRecognizer.HandlePointerEvent(e);
		}

		public void OnBeginGesture()
		{
			// Pressing shrinks the view to 90 percent over 100 ms with an ease-out. Releasing
			// returns it to full size in 50 ms.
			ScaleTo(new Vector2(0.9f), TimeSpan.Zero, TimeSpan.FromMilliseconds(100), null, null, new CubicEase(EasingMode.EaseOut));
		}

		public void OnEndGesture()
		{
			ScaleTo(Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(50), null, null, null);
		}

		public void OnTapped(TappedEventArgs e)
		{
			if (TappedAction != null)
			{
				TappedAction();
			}
		}

		void ITapGestureDelegate.CapturePointer(int pointerId)
		{
			CapturePointer(pointerId);
		}

		void ITapGestureDelegate.ReleasePointer(int pointerId)
		{
			ReleasePointer(pointerId);
		}
	}
}
