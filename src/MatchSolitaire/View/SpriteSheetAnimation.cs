using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
	/// <summary>
	/// Plays the frames of one or more sprite sheets in order as one continuous sequence.
	/// </summary>
	public sealed class SpriteSheetAnimation
	{
		SpriteSheetAnimationTexture[] _spritesheets;
		int _currentSpriteSheetIndex;
		int _currentFrameIndex;
		TimeSpan _nextFrameTimer;
		TimeSpan _frameTimeSpan;
		int _loopStartFrame;

		public TextureAsset Texture;

		public SpriteSheetAnimationTexture.Frame CurrentFrame;

		public SpriteSheetAnimation(SpriteSheetAnimationTexture spritesheet, double framesPerSecond)
		{
			if (spritesheet == null)
			{
				throw new ArgumentNullException("spritesheet");
			}

			_spritesheets = new[] { spritesheet };
			_frameTimeSpan = TimeSpan.FromSeconds(1.0 / framesPerSecond);
		}

		public SpriteSheetAnimation(string textureResourceId, double framesPerSecond = 30, int loopStartFrame = 0)
			: this(new[] { textureResourceId }, framesPerSecond, loopStartFrame)
		{
			if (textureResourceId == null)
			{
				throw new ArgumentNullException("textureResourceId");
			}
		}

		public SpriteSheetAnimation(string[] textureResourceIds, double framesPerSecond = 30, int loopStartFrame = 0)
		{
			if (textureResourceIds == null)
			{
				throw new ArgumentNullException("textureResourceIds");
			}

			_spritesheets = new SpriteSheetAnimationTexture[textureResourceIds.Length];
			for (int i = 0; i < _spritesheets.Length; i++)
			{
				_spritesheets[i] = new SpriteSheetAnimationTexture(textureResourceIds[i]);
			}

			// framesPerSecond sets the span of each frame; 30 gives about 33.3 ms.
			_frameTimeSpan = TimeSpan.FromSeconds(1.0 / framesPerSecond);
			_loopStartFrame = loopStartFrame;
		}

		public bool IsAnimating
		{
			get;
			private set;
		}

		public bool IsRepeating
		{
			get;
			private set;
		}

		public void Load()
		{
			_currentSpriteSheetIndex = 0;
			_currentFrameIndex = 0;

			// Texture stays null until StartAnimation selects the first sheet's texture.
			this.Texture = null;

			foreach (var spritesheet in _spritesheets)
			{
				if (!spritesheet.IsLoaded)
				{
					spritesheet.Load();
				}
			}
		}

		public void Unload()
		{
			this.IsAnimating = false;
			_currentSpriteSheetIndex = 0;
			_currentFrameIndex = 0;

			this.Texture = null;

			foreach (var spritesheet in _spritesheets)
			{
				if (spritesheet.IsLoaded)
				{
					spritesheet.Unload();
				}
			}
		}

		public void StartAnimation(bool repeat = false)
		{
			_currentSpriteSheetIndex = 0;
			this.Texture = _spritesheets[0].Texture;

			var frames = _spritesheets[0].Frames;
			_currentFrameIndex = 0;
			if (frames == null || frames.Length == 0)
			{
				this.CurrentFrame = SpriteSheetAnimationTexture.Frame.Empty;
			}
			else
			{
				this.CurrentFrame = frames[0];
			}
			// Starting the timer at a full span makes the first Update that has frames advance
			// past frame 0.
			_nextFrameTimer = _frameTimeSpan;
			this.IsAnimating = true;
			this.IsRepeating = repeat;
		}

		public void StopAnimation()
		{
			this.IsAnimating = false;
		}

		public void Update(GameTime gameTime)
		{
			if (this.IsAnimating)
			{
				// Update the timer
				_nextFrameTimer += gameTime.ElapsedGameTime;

				// Get the current spritesheet's frames
				var frames = _spritesheets[_currentSpriteSheetIndex].Frames;

				// If we've passed the current frame's time and we have frames we are going to render
				if (_nextFrameTimer >= _frameTimeSpan && frames != null && frames.Length != 0)
				{
					// Increment to the next frame
					_currentFrameIndex += 1;

					// If we've passed the end of the frame list
					if (_currentFrameIndex >= frames.Length)
					{
						// If there are more textures and frames to loop and render
						if (_currentSpriteSheetIndex + 1 < _spritesheets.Length)
						{
							// Move to the next spritesheet texture and begin rendering the first frame
							_currentSpriteSheetIndex += 1;
							frames = _spritesheets[_currentSpriteSheetIndex].Frames;
							_currentFrameIndex = 0;

							this.Texture = _spritesheets[_currentSpriteSheetIndex].Texture;
						}
						// Else if we are repeating, go back to the first texture and repeat from the at the _loopStartFrame
						else if (this.IsRepeating)
						{
							_currentSpriteSheetIndex = 0;
							frames = _spritesheets[0].Frames;
							_currentFrameIndex = _loopStartFrame;
							// The loop start frame counts across sheets. With sheets of 10 and 8
							// frames, a loop start of 12 resumes at frame 2 of the second sheet,
							// so it must be below the total frame count.
							while (_currentFrameIndex >= frames.Length)
							{
								_currentFrameIndex -= frames.Length;
                                _currentSpriteSheetIndex += 1;
								frames = _spritesheets[_currentSpriteSheetIndex].Frames;
							}

							this.Texture = _spritesheets[_currentSpriteSheetIndex].Texture;
						}
						else
						{
							// Otherwise, we are out of textures and we have reached the end of our rendering -- roll back to the last item and stop the animation
							_currentFrameIndex -= 1;
							this.IsAnimating = false;
						}
					}

					// After a sheet change, frames is the new sheet's list, which must not be
					// empty.
					this.CurrentFrame = frames[_currentFrameIndex];

					// Reset the next frame timer, factoring in any overages from the previous frame (in a long game update we may skip a frame -- so this normalizes things out when that occurs)
					_nextFrameTimer -= _frameTimeSpan;
					if (_nextFrameTimer > _frameTimeSpan)
					{
						// Only one frame advances per Update, so leftover time beyond one span is
						// cut to the remainder. At 33.3 ms per frame, 86.7 ms left over becomes 20
						// ms.
						_nextFrameTimer = new TimeSpan(_nextFrameTimer.Ticks % _frameTimeSpan.Ticks);
					}
				}
			}
		}
	}
}
