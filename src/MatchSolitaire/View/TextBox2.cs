/*
 * A tappable text field that draws a nine-slice background and one line of text. A tap runs
 * TappedAction, then opens the platform keyboard input prefilled with the current text. The
 * keyboard result, unless null, becomes the new Text, after which TextChangedAction runs.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Game.Platform;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
	public sealed class TextBox2 : Control, ITapGestureDelegate
	{
		private TapGestureRecognizer _tapRecognizer;
		private FontAsset _font;
		private string _text;
		private TextDrawInfo _drawInfo;

		public TextBox2()
		{
			HitTestVisible = true;
			TextOrigin = Origin.MiddleLeft;
			_text = string.Empty;
			// The default MaxLength of -1 is handed unchanged to the keyboard input.
			MaxLength = -1;
			_tapRecognizer = new TapGestureRecognizer(this, false);
		}

		public Scale9TextureAsset BackgroundImage { get; set; }

		public FontAsset Font
		{
			get { return _font; }

			set
			{
				// Assigning the same font keeps the existing draw info. A new font rebuilds it
				// carrying the current text, and until a font is set there is no draw info for
				// Text to update.
				if (object.ReferenceEquals(value, _font))
				{
					return;
				}

				_font = value;
				_drawInfo = new TextDrawInfo(value) { Text = _text };
			}
		}

		public string Text
		{
			get { return _text; }

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				if (value == _text)
				{
					return;
				}

				_text = value;

				TextDrawInfo drawInfo = _drawInfo;
				if (drawInfo != null)
				{
					drawInfo.Text = value;
				}
			}
		}

		public Origin TextOrigin { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public TextInputType InputType { get; set; }
		public int MaxLength { get; set; }
		public Action TappedAction { get; set; }
		public Action TextChangedAction { get; set; }

		public override void Draw(DrawContext context, GameTime gameTime)
		{
			base.Draw(context, gameTime);
			context.DrawTexture(BackgroundImage, RenderBounds, BackgroundColor);

			Rectangle renderBounds = RenderBounds;
			// The text is inset 10 pixels from each side of the background.
			renderBounds.X += 10;
			renderBounds.Width -= 20;

			context.DrawText(_drawInfo, renderBounds, ForegroundColor, TextOrigin);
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

		public void OnBeginGesture()
		{
		}

		public void OnEndGesture()
		{
		}

		public async void OnTapped(TappedEventArgs e)
		{
			if (TappedAction != null)
			{
				TappedAction();
			}

			// TextChangedAction runs after the await whether or not the text changed, including
			// when the result is null.
			string text = await TextInput.ShowKeyboardInput(Title, Description, Text, InputType, MaxLength);

			if (text != null)
			{
				Text = text;
			}

			if (TextChangedAction != null)
			{
				TextChangedAction();
			}
		}
	}
}
