namespace MatchSolitaire.View
{
    using System;
    using NorreTo.Game;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Provides an symmetrical ring of lights.
    /// </summary>
    public sealed class LightRingView
    {
        /// <summary>
        /// Indicates the number of lights contained in the ring.
        /// </summary>
        public readonly int LightCount;

        /// <summary>
        /// Indicates the size of the individual lights.
        /// </summary>
        public Size LightSize;

        /// <summary>
        /// Indicates the position of the light ring's center.
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// Indicates the translation of the light ring.
        /// </summary>
        public Vector2 Translation;

        /// <summary>
        /// Indicates the radius of the light ring.
        /// </summary>
        public float Radius;

        /// <summary>
        /// Gets or sets the opacity between 0 and 1.
        /// </summary>
        public float Opacity = 1F;

        /// <summary>
        /// Gets or sets the scale of the light ring.
        /// </summary>
        public Vector2 Scale;

        /// <summary>
        /// Lights take these three colours in turn around the ring.
        /// </summary>
        private Microsoft.Xna.Framework.Color[] _colors = new Microsoft.Xna.Framework.Color[] { Microsoft.Xna.Framework.Color.FromNonPremultiplied(255, 215, 93, 255), Microsoft.Xna.Framework.Color.FromNonPremultiplied(229, 115, 115, 255), Microsoft.Xna.Framework.Color.FromNonPremultiplied(33, 196, 188, 255) };
        private LightSprite[] _lightSprites;

        private SpriteBatch<Sprite> _spriteBatch;
        private GameTimer _gameTimer;
        private int _startingColorIndex;
        private StarSprite[] _starSprites;
        private float _rating;
        private float _streakRating;

        /// <summary>
        /// Initializes a new instance of the <see cref="LightRingView"/> class.
        /// </summary>
        /// <param name="lightCount">The number of lights contained in the ring.</param>
        public LightRingView(int lightCount)
        {
            this.LightCount = lightCount;

            _lightSprites = new LightSprite[lightCount];
            // There are always five rating stars. The batch capacity covers every light plus these
            // stars.
            _starSprites = new StarSprite[5];

            _spriteBatch = new SpriteBatch<Sprite>(lightCount + _starSprites.Length);
            _gameTimer = new GameTimer();
        }

        private ThemeManager Theme
        {
            get
            {
                return ThemeManager.Instance;
            }
        }

        /// <summary>
        /// Loads the control.
        /// </summary>
        public void Load()
        {
            var lightCount = _lightSprites.Length;

            for (int index = 0; index < lightCount; index++)
            {
                var lightSprite = new LightSprite(this)
                {
                    Origin = Origin.Center,
                    IsVisible = true,
                };

                _lightSprites[index] = lightSprite;
                _spriteBatch.Add(lightSprite);
            }

            // This needs every light sprite to exist first, because it writes a colour to each
            // one. It also advances the starting colour.
            this.UpdateLightColors();

            for (int index = 0; index < 5; index++)
            {
                var starSprite = new StarSprite(this)
                {
                    Origin = Origin.Center,
                    IsVisible = false,
                    IsBackgroundVisible = true,
                };

                _starSprites[index] = starSprite;
                _spriteBatch.Add(starSprite);
            }
        }

        /// <summary>
        /// Measures the control.
        /// </summary>
        public void Measure()
        {
            var lightCount = _lightSprites.Length;

            for (int index = 0; index < lightCount; index++)
            {
                // Measure and Arrange need Load to have run, since the sprite arrays are empty
                // until then.
                _lightSprites[index].Size = this.LightSize;
            }

            foreach (var starSprite in _starSprites)
            {
                starSprite.Scale = new Vector2(0.33F);
            }
        }

        /// <summary>
        /// Arranges the control.
        /// </summary>
        public void Arrange()
        {
            Vector2 center = this.Position;
            float radius = this.Radius;
            int lightCount = _lightSprites.Length;

            // For example, 24 lights step 15 degrees apart. With zero lights the step is infinite,
            // but no light is placed.
            Angle angleOffset = Angle.FromDegrees((float)(360.0 / lightCount));
            Angle currentAngle = Angle.Zero;

            for (int index = 0; index < lightCount; index++)
            {
                // Scale stretches the ring per axis. Angle zero is at +X, and with Y pointing
                // down, angles advance clockwise on screen.
                _lightSprites[index].Position = new Vector2(
                    (float)(center.X + (radius * this.Scale.X * System.Math.Cos(currentAngle.Radians))),
                    (float)(center.Y + (radius * this.Scale.Y * System.Math.Sin(currentAngle.Radians))));

                currentAngle += angleOffset;
            }

            this.ArrangeStars();
        }

        /// <summary>
        /// Arranges the rating stars.
        /// </summary>
        private void ArrangeStars()
        {
            Vector2 center = this.Position;
            int lightCount = _lightSprites.Length;

            Angle angleOffset = Angle.FromDegrees((float)(360.0 / lightCount));
            // This starts two steps before 270 degrees, which is straight up with Y down, so the
            // five stars centre on the top. With 24 lights they sit at 240, 255, 270, 285 and 300
            // degrees.
            Angle currentAngle = Angle.HalfCircle + Angle.QuarterCircle - angleOffset - angleOffset;

            for (int index = 0; index < 5; index++)
            {
                float radius;

                // The middle star is enlarged and pushed 18 units outward once the rating reaches
                // 1.
                if (index == 2 && _rating >= 1.0F)
                {
                    radius = this.Radius + 18;
                    _starSprites[index].Scale = new Vector2(0.6F);
                    _starSprites[index].IsBackgroundVisible = true;
                }
                else
                {
                    radius = this.Radius;
                    _starSprites[index].Scale = new Vector2(0.3F);
                }

                _starSprites[index].Rotation = currentAngle + Angle.QuarterCircle;
                _starSprites[index].Position = new Vector2(
                    (float)(center.X + (radius * this.Scale.X * System.Math.Cos(currentAngle.Radians))),
                    (float)(center.Y + (radius * this.Scale.Y * System.Math.Sin(currentAngle.Radians))));

                currentAngle += angleOffset;
            }
        }

        /// <summary>
        /// Updates the control.
        /// </summary>
        /// <param name="gameTime">Time elapsed since the last update.</param>
        public void Update(GameTime gameTime)
        {
            _gameTimer.Update(gameTime);
            _spriteBatch.Update(gameTime);
        }

        /// <summary>
        /// Draws the control.
        /// </summary>
        /// <param name="context">The draw context used to draw the control.</param>
        /// <param name="gameTime">Time elapsed since the last frame.</param>
        public void Draw(DrawContext context, GameTime gameTime)
        {
            // Scale and opacity are pushed to the sprites on every draw, so changes to the public
            // fields show without Load or Measure. Moving the ring still needs Arrange.
            foreach (var lightSprite in _lightSprites)
            {
                lightSprite.Scale = this.Scale;
                lightSprite.Opacity = this.Opacity;
            }

            foreach (var starSprite in _starSprites)
            {
                starSprite.Opacity = this.Opacity;
            }

            _spriteBatch.Draw(context, gameTime);
        }

        /// <summary>
        /// Sets the current star rating and gold star rating.
        /// </summary>
        /// <param name="rating">The player rating to display.</param>
        /// <param name="streakRating">The streak rating to display.</param>
        public void SetRating(float rating, float streakRating)
        {
            _rating = rating;
            _streakRating = streakRating;

            // Whole stars are filled in order and the remainder goes to the next one. For example,
            // 2.5 gives 1, 1, 0.5, 0, 0. Gold stars fill the same way.
            float stars = ViewModel.PlayerStatistics.RatingToStarRating(rating);
            float goldStars = ViewModel.PlayerStatistics.RatingToGoldRating(rating, streakRating);

            // The star layout depends on the rating, so it is redone here.
            this.ArrangeStars();

            for (int index = 0; index < 5; index++)
            {
                StarSprite starSprite = _starSprites[index];

                // A zero rating shows lights 16 to 20 instead of the stars. This indexing needs a
                // ring of at least 21 lights.
                if (rating == 0)
                {
                    // No rating, show neon green lights
                    _lightSprites[16 + index].IsVisible = true;
                    starSprite.Rating = 0.0F;
                    starSprite.StreakRating = 0.0F;
                    starSprite.IsVisible = false;
                }
                else
                {
                    // Has rating, hide neon lights
                    _lightSprites[16 + index].IsVisible = false;

                    if (stars >= 1.0F)
                    {
                        starSprite.Rating = 1.0F;
                        stars -= 1;
                    }
                    else
                    {
                        starSprite.Rating = stars;
                        stars = 0;
                    }

                    if (goldStars >= 1.0F)
                    {
                        starSprite.StreakRating = 1.0F;
                        goldStars -= 1;
                    }
                    else
                    {
                        starSprite.StreakRating = goldStars;
                        goldStars = 0;
                    }

                    starSprite.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Starts the light ring animation.
        /// </summary>
        public void StartAnimation()
        {
            // Each tick recolours the lights and schedules the next tick one second later. Every
            // call starts its own chain, and StopAnimation clears all of them.
            _gameTimer.DelaySeconds(1.0, () =>
            {
                this.UpdateLightColors();
                this.StartAnimation();
            });
        }

        /// <summary>
        /// Stops the light ring animation.
        /// </summary>
        public void StopAnimation()
        {
            _gameTimer.Clear();
        }

        /// <summary>
        /// Updates the light color palette.
        /// </summary>
        private void UpdateLightColors()
        {
            // Light i gets colour (start + i) mod 3. Decrementing start gives each light the
            // previous light's colour, so the pattern moves one light further each tick.
            int colorIndex = _startingColorIndex;

            foreach (var lightSprite in _lightSprites)
            {
                lightSprite.Color = _colors[colorIndex];

                // Advance the color index
                colorIndex++;
                if (colorIndex >= _colors.Length)
                {
                    colorIndex = 0;
                }
            }

            // Advance the starting color index
            _startingColorIndex--;
            if (_startingColorIndex < 0)
            {
                _startingColorIndex = _colors.Length - 1;
            }
        }
    }
}
