/*
 * Process-wide singleton holding a one-pixel white texture that DrawContext stretches and tints to
 * draw lines and rectangles. LoadContent must run before shapes are drawn; it rebuilds the texture
 * only when it is missing or disposed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
	sealed class DrawResources
	{
		internal static readonly DrawResources Shared = new DrawResources();

		Texture2D _singleWhitePixel;

		DrawResources()
		{
		}

		internal Texture2D SingleWhitePixel
		{
			get { return _singleWhitePixel; }
		}

		#region content loading and unloading

		internal void LoadContent(GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			if (_singleWhitePixel == null || _singleWhitePixel.IsDisposed)
			{
				_singleWhitePixel = new Texture2D(graphicsDevice, 1, 1);
				// White, so the tint multiplication in SpriteBatch yields exactly the requested
				// color.
				_singleWhitePixel.SetData(new[] { Color.White });
			}
		}

		internal void UnloadContent()
		{
			if (_singleWhitePixel != null)
			{
				_singleWhitePixel.Dispose();
				_singleWhitePixel = null;
			}
		}

		#endregion
	}
}
