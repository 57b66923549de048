/*
 * Wraps a SpriteBatch and offers shape, text and texture drawing for controls, multiplying every
 * color by the current opacity. LoadContent must create the batch first. BeginDraw then starts a
 * deferred batch with a transform and opacity, draw calls queue sprites, and EndDraw submits them.
 * GetSpriteBatch throws when the batch is missing or disposed. Font effects end the batch and
 * restart it with the effect's shader, then restart it plain, reusing the same transform. Shapes
 * stretch the shared one-pixel texture from DrawResources.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
	public sealed class DrawContext
	{
		GraphicsDevice _graphicsDevice;
		SpriteBatch _spriteBatch;

		/// <summary>
		/// Kept so BeginEffect and EndEffect can restart the batch under the same transform.
		/// </summary>
		Matrix _transformMatrix;
		/// <summary>
		/// Multiplier applied to every color; BeginEffect may force it to 1 temporarily.
		/// </summary>
		float _opacity;
		/// <summary>
		/// Holds the BeginDraw opacity so EndEffect can restore _opacity.
		/// </summary>
		float _inheritedOpacity;

		internal DrawContext(GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException(nameof(graphicsDevice));

			_graphicsDevice = graphicsDevice;
		}

		GraphicsDevice GraphicsDevice
		{
			get { return _graphicsDevice; }
		}

		/// <summary>
		/// Passed to every Begin call along with RasterizerState; a null value leaves the
		/// SpriteBatch default.
		/// </summary>
		internal BlendState BlendState
		{
			get;
			set;
		}

		internal RasterizerState RasterizerState
		{
			get;
			set;
		}

		#region inherited state

		internal Matrix InheritedTransformMatrix
		{
			get { return _transformMatrix; }
		}

		public float InheritedOpacity
		{
			get { return _inheritedOpacity; }
		}

		#endregion

		#region load and unload contents

		/// <summary>
		/// Repeated calls keep an existing live batch and only replace a missing or disposed one.
		/// </summary>
		internal void LoadContent()
		{
			if (_spriteBatch == null || _spriteBatch.IsDisposed)
			{
				_spriteBatch = new SpriteBatch(GraphicsDevice);
			}
		}

		internal void UnloadContent()
		{
			if (_spriteBatch != null)
			{
				_spriteBatch.Dispose();
				_spriteBatch = null;
			}
		}

		#endregion

		#region rendering control

		/// <summary>
		/// Deferred mode queues sprites and submits them at EndDraw in call order. Both opacity
		/// fields are reset here, ending any earlier effect state.
		/// </summary>
		internal void BeginDraw(Matrix transformMatrix, float opacity)
		{
			_transformMatrix = transformMatrix;
			_opacity = opacity;
			_inheritedOpacity = opacity;

			var spriteBatch = GetSpriteBatch();
			spriteBatch.Begin(
				SpriteSortMode.Deferred,
				BlendState, null, null, RasterizerState,
				null, transformMatrix);
		}

		internal void EndDraw()
		{
			var spriteBatch = GetSpriteBatch();
			spriteBatch.End();
		}

		/// <summary>
		/// Ending the batch submits the sprites already queued without the effect. When the effect
		/// sets its own color, opacity becomes 1 until EndEffect.
		/// </summary>
		internal void BeginEffect(EffectInstance effect)
		{
			if (effect == null)
				throw new ArgumentNullException(nameof(effect));

			if (effect.OverridesColorParameter)
				_opacity = 1;

			var spriteBatch = GetSpriteBatch();
			spriteBatch.End();
			spriteBatch.Begin(
				SpriteSortMode.Deferred,
				BlendState, null, null, RasterizerState,
				effect.InternalEffect, _transformMatrix);
			effect.Begin();
		}

		/// <summary>
		/// Submits the sprites drawn with the effect, restores the BeginDraw opacity, and reopens a
		/// plain batch.
		/// </summary>
		internal void EndEffect()
		{
			_opacity = _inheritedOpacity;

			var spriteBatch = GetSpriteBatch();
			spriteBatch.End();
			spriteBatch.Begin(
				SpriteSortMode.Deferred,
				BlendState, null, null, RasterizerState,
				null, _transformMatrix);
		}

		#endregion

		#region drawing shapes

		public void DrawRectangle(Rectangle rect, Color color)
		{
			DrawRectangle(new Vector2(rect.X, rect.Y), new Size(rect.Width, rect.Height), color, Angle.Zero, Origin.TopLeft, Vector2.One);
		}

		/// <summary>
		/// The pixel origin (0, 0.5) centers the thickness on the line. For example, (0,0) to (3,4)
		/// gives an angle of about 0.927 rad and a length of 5, drawn as a 5 by thickness strip.
		/// </summary>
		public void DrawLine(Vector2 start, Vector2 end, Color color, float thickness)
		{
			var spriteBatch = GetSpriteBatch();
			float angle = (float)Math.Atan2(end.Y - start.Y, end.X - start.X);
			float length = (start - end).Length();
			spriteBatch.Draw(DrawResources.Shared.SingleWhitePixel, start, null, color * _opacity, angle, new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
		}

		public void DrawLine(Vector2 start, Angle angle, float length, Color color, float thickness)
		{
			var spriteBatch = GetSpriteBatch();
			spriteBatch.Draw(DrawResources.Shared.SingleWhitePixel, start, null, color * _opacity, angle.Radians, new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
		}

		public void DrawRectangle(Rectangle rect, Color color, Angle rotation)
		{
			DrawRectangle(new Vector2(rect.X, rect.Y), new Size(rect.Width, rect.Height), color, rotation, Origin.TopLeft, Vector2.One);
		}

		/// <summary>
		/// The origin is in source-texture units. Because the texture is a single pixel, 0.5 lands
		/// halfway across the scaled rectangle.
		/// </summary>
		public void DrawRectangle(Vector2 position, Size size, Color color, Angle rotation, Origin origin, Vector2 scale)
		{
			var spriteBatch = GetSpriteBatch();
			var s = new Vector2(size.Width, size.Height) * scale;
			spriteBatch.Draw(DrawResources.Shared.SingleWhitePixel, position, null, color * _opacity,
							 rotation.Radians, origin.Vector2, s, SpriteEffects.None, 0);
		}

		#endregion

		#region drawing text

		/// <summary>
		/// Draws a String. The text is drawn with the left and baseline at the
		/// specified position. The text can be drawn at an angle.
		/// </summary>
		/// <param name="font">Font</param>
		/// <param name="text">String to draw.</param>
		/// <param name="position">The drawing location.</param>
		/// <param name="origin">
		/// The origin to anchor around. This origin is applied on scaled text.
		/// </param>
		/// <param name="color">Color to tint tthe sprite.</param>
		public void DrawText(FontAsset font, string text, Vector2 position, Vector2 origin, Color color)
		{
			DrawText(font, text, position, origin, color, Vector2.One, Angle.Zero);
		}

		/// <summary>
		/// Draws a String. The text is drawn with the left and baseline at the
		/// specified position. The text can be drawn at an angle.
		/// </summary>
		/// <param name="font">Font</param>
		/// <param name="text">String to draw.</param>
		/// <param name="position">The drawing location.</param>
		/// <param name="origin">
		/// The origin to anchor around. This origin is applied on scaled text.
		/// </param>
		/// <param name="color">Color to tint tthe sprite.</param>
		/// <param name="scale">Scale of the text.</param>
		/// <param name="rotation"> Rotation angle.</param>
		public void DrawText(FontAsset font, string text, Vector2 position, Vector2 origin, Color color,
							 Vector2 scale, Angle rotation)
		{
			// A null font throws, but null or empty text returns without drawing.
			if (font == null)
				throw new ArgumentNullException(nameof(font));

			if (string.IsNullOrEmpty(text))
				return;

			var spriteBatch = GetSpriteBatch();
			if (font.Effect != null)
				BeginEffect(font.Effect);
			font.DrawString(spriteBatch, text, position, color * _opacity, rotation.Radians, origin, scale,
							SpriteEffects.None, 0.0f);
			if (font.Effect != null)
				EndEffect();
		}

		public void DrawText(TextDrawInfo textInfo, Vector2 position, Color color, Origin textOrigin, Vector2 scale)
		{
			DrawText(textInfo, position, color, textOrigin, scale, Angle.Zero);
		}

		public void DrawText(TextDrawInfo textInfo, Vector2 position, Color color, Origin textOrigin, Vector2 scale, Angle rotation)
		{
			// A null textInfo is skipped silently, unlike the FontAsset overload.
			if (textInfo == null)
				return;

			var spriteBatch = GetSpriteBatch();
			if (textInfo.Font.Effect != null)
				BeginEffect(textInfo.Font.Effect);
			textInfo.Draw(spriteBatch, position, color * _opacity, textOrigin, scale, rotation.Radians);
			if (textInfo.Font.Effect != null)
				EndEffect();
		}

		public void DrawText(TextDrawInfo textInfo, Rectangle bounds, Color color, Origin textOrigin)
		{
			DrawText(textInfo, bounds, color, textOrigin, Vector2.One);
		}

		public void DrawText(TextDrawInfo textInfo, Rectangle bounds, Color color, Origin textOrigin, Vector2 scale)
		{
			if (textInfo == null)
				return;

			var spriteBatch = GetSpriteBatch();
			if (textInfo.Font.Effect != null)
				BeginEffect(textInfo.Font.Effect);
			textInfo.Draw(spriteBatch, bounds, color * _opacity, textOrigin, scale);
			if (textInfo.Font.Effect != null)
				EndEffect();
		}

		public void DrawText(TextDrawInfo textInfo, Rectangle bounds, TextDrawAttributes attributes, Origin textOrigin, Vector2 scale)
		{
			if (textInfo == null)
				return;

			var spriteBatch = GetSpriteBatch();
			if (textInfo.Font.Effect != null)
				BeginEffect(textInfo.Font.Effect);
			// Opacity is passed separately here because the colors come from attributes.
			textInfo.Draw(spriteBatch, bounds, attributes, _opacity, textOrigin, scale);
			if (textInfo.Font.Effect != null)
				EndEffect();
		}

		#endregion

		#region drawing textures

		public void DrawTexture(Scale9TextureAsset scale9Texture, Rectangle bounds, Color color)
		{
			// Skipped silently when the asset or its draw info is missing.
			if (scale9Texture == null || scale9Texture.DrawInfo == null)
				return;
			var spriteBatch = GetSpriteBatch();
			scale9Texture.DrawInfo.Draw(spriteBatch, bounds, color * _opacity);
		}

		public void DrawTexture(Scale9TextureDrawInfo drawInfo, Rectangle bounds, Color color)
		{
			if (drawInfo == null)
				return;
			var spriteBatch = GetSpriteBatch();
			drawInfo.Draw(spriteBatch, bounds, color * _opacity);
		}

		/// <summary>
		/// Draws a raw texture; ControlContainer uses it to composite cached render targets.
		/// </summary>
		internal void DrawTexture(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color,
								float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects = SpriteEffects.None)
		{
			var spriteBatch = GetSpriteBatch();
			spriteBatch.Draw(texture, position, sourceRectangle, color * _opacity, rotation, origin, scale, effects,
							 0.0f);
		}

		public void DrawTexture(TextureAsset texture, Rectangle bounds)
		{
			if (texture == null)
				throw new ArgumentNullException(nameof(texture));

			DrawTexture(texture, bounds, Color.White, Origin.TopLeft, Angle.Zero, Vector2.One);
		}

		public void DrawTexture(TextureAsset texture, Rectangle bounds, Color color)
		{
			if (texture == null)
				throw new ArgumentNullException(nameof(texture));

			DrawTexture(texture, bounds, color, Origin.TopLeft, Angle.Zero, Vector2.One);
		}

		public void DrawTexture(TextureAsset texture, Rectangle bounds, Color color, Origin origin)
		{
			DrawTexture(texture, bounds, color, origin, Angle.Zero, Vector2.One);
		}

		public void DrawTexture(TextureAsset texture, Rectangle bounds, Color color, Origin origin, Angle rotation)
		{
			DrawTexture(texture, bounds, color, origin, rotation, Vector2.One);
		}

		/// <summary>
		/// Fits the texture with one uniform scale, the smaller of the two bound-to-texture ratios.
		/// For example, 200x100 into 100x100 gives min(0.5, 1.0) = 0.5, so it is drawn 100x50. The
		/// same origin fraction positions both the point in bounds and the texture origin, so those
		/// two points coincide.
		/// </summary>
		void DrawTexture(TextureAsset texture, Rectangle bounds, Color color, Origin origin, Angle rotation, Vector2 scale)
		{
			if (texture == null)
				throw new ArgumentNullException(nameof(texture));

			var spriteBatch = GetSpriteBatch();
			scale *= new Vector2(Math.Min(bounds.Width / (float)texture.Width, bounds.Height / (float)texture.Height));

			var pos = new Vector2(
				bounds.X + origin.X * bounds.Width,
				bounds.Y + origin.Y * bounds.Height);

			var texOrigin = new Vector2(
				texture.SourceCornerOffset.X + origin.X * texture.Width,
				texture.SourceCornerOffset.Y + origin.Y * texture.Height);

			spriteBatch.Draw(
				texture.Texture2D, pos, texture.SourceRectangle, color * _opacity,
				rotation.Radians, texOrigin, scale, SpriteEffects.None, 0);
		}

		public void DrawTexture(TextureAsset texture, Vector2 position, Rectangle? sourceRectangle = null)
		{
			DrawTexture(texture, position, Color.White, Angle.Zero, Vector2.Zero, Vector2.One, FlipOptions.None, sourceRectangle);
		}

		public void DrawTexture(TextureAsset texture, Vector2 position, Color color, Rectangle? sourceRectangle = null)
		{
			DrawTexture(texture, position, color, Angle.Zero, Origin.TopLeft, Vector2.One, FlipOptions.None, sourceRectangle);
		}

		/// <summary>
		/// With a packed source, the requested rectangle is moved by the untrimmed corner and, if
		/// trimmed, clipped to the packed region. For example, corner (10,20) and request (5,5,8,8)
		/// give (15,25,8,8) and, at zero origin, an offset of (-5,-5). flipOptions is cast by
		/// value, so its members must share SpriteEffects' numbers.
		/// </summary>
		public void DrawTexture(TextureAsset texture, Vector2 position, Color color, Angle rotation, Origin origin,
		                        Vector2 scale, FlipOptions flipOptions = FlipOptions.None, Rectangle? sourceRectangle = null)
		{
			if (texture == null)
			{
				throw new ArgumentNullException(nameof(texture));
			}

			Vector2 textureOffset;

			if (sourceRectangle != null)
			{
				if (texture.SourceRectangle != null)
				{
					var adjustedSourceRectangle = new Rectangle(
						sourceRectangle.Value.X + texture.SourceUntrimmedRectangle.X,
						sourceRectangle.Value.Y + texture.SourceUntrimmedRectangle.Y,
						sourceRectangle.Value.Width, sourceRectangle.Value.Height);

					if (texture.IsSourceRectangleTrimmed)
					{
						adjustedSourceRectangle =
							Rectangle.Intersect(adjustedSourceRectangle, texture.SourceRectangle.Value);
					}
					sourceRectangle = adjustedSourceRectangle;

					textureOffset = new Vector2(
						texture.SourceUntrimmedRectangle.X - sourceRectangle.Value.X + sourceRectangle.Value.Width * origin.X,
						texture.SourceUntrimmedRectangle.Y - sourceRectangle.Value.Y + sourceRectangle.Value.Height * origin.Y);
				}
				else
				{
					textureOffset = new Vector2(
						sourceRectangle.Value.Width * origin.X,
						sourceRectangle.Value.Height * origin.Y);

				}
			}
			else
			{
				textureOffset = new Vector2(
					texture.SourceCornerOffset.X + texture.Width * origin.X,
					texture.SourceCornerOffset.Y + texture.Height * origin.Y);
			}

			var spriteBatch = GetSpriteBatch();
			spriteBatch.Draw(texture.Texture2D, position,
			                 sourceRectangle ?? texture.SourceRectangle, color * _opacity,
			                 rotation.Radians, textureOffset,
			                 scale, (SpriteEffects)flipOptions,
			                 0.0f);
		}

		/// <summary>
		/// Like the overload above, but the origin is in pixels and added to the offset. A source
		/// rectangle is adjusted only when the texture also has one; otherwise it is used as given.
		/// </summary>
		public void DrawTexture(TextureAsset texture, Vector2 position, Color color, Angle rotation, Vector2 textureOrigin,
		                        Vector2 scale, FlipOptions flipOptions = FlipOptions.None, Rectangle? sourceRectangle = null)
		{
			if (texture == null)
			{
				throw new ArgumentNullException(nameof(texture));
			}

			Vector2 textureOffset;

			if (sourceRectangle != null && texture.SourceRectangle != null)
			{
				var adjustedSourceRectangle = new Rectangle(
					sourceRectangle.Value.X + texture.SourceUntrimmedRectangle.X,
					sourceRectangle.Value.Y + texture.SourceUntrimmedRectangle.Y,
					sourceRectangle.Value.Width, sourceRectangle.Value.Height);

				if (texture.IsSourceRectangleTrimmed)
				{
					adjustedSourceRectangle =
						Rectangle.Intersect(adjustedSourceRectangle, texture.SourceRectangle.Value);
				}
				sourceRectangle = adjustedSourceRectangle;

				textureOffset = new Vector2(
					texture.SourceUntrimmedRectangle.X - sourceRectangle.Value.X,
					texture.SourceUntrimmedRectangle.Y - sourceRectangle.Value.Y);
			}
			else
			{
				textureOffset = new Vector2(
					texture.SourceCornerOffset.X,
					texture.SourceCornerOffset.Y);
			}

			var spriteBatch = GetSpriteBatch();
			spriteBatch.Draw(texture.Texture2D, position,
			                 sourceRectangle ?? texture.SourceRectangle, color * _opacity,
			                 rotation.Radians, textureOffset + textureOrigin,
			                 scale, (SpriteEffects)flipOptions,
			                 0.0f);
		}
		#endregion
		/// <summary>
		/// Throws before LoadContent or after UnloadContent, since both leave no usable batch.
		/// </summary>
		SpriteBatch GetSpriteBatch()
		{
			var spriteBatch = _spriteBatch;
			if (spriteBatch == null)
				throw new InvalidOperationException();

			if (spriteBatch.IsDisposed)
				throw new ObjectDisposedException("spriteBatch");

			return spriteBatch;
		}
	}
}
