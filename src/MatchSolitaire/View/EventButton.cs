/*
 * A round button for the team event, driven by Journey.Main and EventManager.Instance. UpdateState
 * picks one of four draw states. Starting shows a coin background, the abbreviated event value
 * and, past level 50, a ticket badge. InProgress shows a four-bar histogram of team scores.
 * Complete shows the winning team icon with sparkling gleams. Load creates a value label and a
 * gleam overlay, and Measure and Arrange size them to two thirds of the button and centre them.
 * Update rewrites the countdown caption and calls Event.Update once per synchronized tick. Bar
 * geometry is computed from Size when UpdateState runs and is not recomputed by Measure, so
 * UpdateState should run after the button has been measured.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using AppColor = Microsoft.Xna.Framework.Color;

namespace MatchSolitaire.View
{
    public sealed class EventButton : RoundLabelButton
    {
        private Label _valueLabel;
        /// <summary>
        /// True once the furthest level index exceeds 50. It gates the countdown caption and the
        /// ticket badge.
        /// </summary>
        private bool _hasMetRequirements;
        private DrawState _drawState;
        /// <summary>
        /// Allocated on the first InProgress update. HistogramBar is a struct, so writes such as
        /// bars[0].Color change the array element in place.
        /// </summary>
        private HistogramBar[] _bars;
        private TextureAsset _winningTeamTexture;
        private Color _winningTeamColor;
        private SpriteBatchControl<GleamSprite> _gleamOverlaySpriteBatch;
        private FastRandom _fastRandom;
        private bool _sparkle;
        /// <summary>
        /// Same scheme as the challenge button: MinValue refreshes on the next Update.
        /// </summary>
        private TimeSpan _nextCountdownUpdate = TimeSpan.MinValue;

        private ThemeManager Theme => ThemeManager.Instance;

        private EventManager Event => EventManager.Instance;

        public bool Sparkle
        {
            get { return _sparkle; }
            set
            {
                // Requires Load to have run. Turning sparkle on shows the overlay and starts a
                // slow sparkle on every gleam, with InitializeGleam as its callback.
                if (value)
                {
                    _gleamOverlaySpriteBatch.Enabled = true;
                    _gleamOverlaySpriteBatch.Visible = true;
                    foreach (var gleam in _gleamOverlaySpriteBatch)
                    {
                        gleam.StartSlowSparkle(InitializeGleam);
                    }
                }
                else
                {
                    _gleamOverlaySpriteBatch.Enabled = false;
                    _gleamOverlaySpriteBatch.Visible = false;
                }
                _sparkle = value;
            }
        }

        public EventButton()
        {
        }

        private void InitializeGleam(GleamSprite gleam)
        {
            var buttonBounds = _gleamOverlaySpriteBatch.Bounds;
            // Placement is skipped while the overlay has no area yet (before Measure), so the
            // gleam keeps its previous position and scale.
            if (buttonBounds.Width > 0 && buttonBounds.Height > 0)
            {
                gleam.Position = new Vector2(_fastRandom.Next(0, buttonBounds.Width), 
                    _fastRandom.Next(0, buttonBounds.Height));
                // Each gleam gets a random position inside the overlay and a uniform scale between
                // 1.5 and 2.5.
                gleam.Scale = new Vector2(_fastRandom.NextSingle(1.5f, 2.5f));
            }
        }

        public override void Load()
        {
            base.Load();

            _fastRandom = new FastRandom();

            _valueLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };

            AddChild(_valueLabel);

            _gleamOverlaySpriteBatch = new SpriteBatchControl<GleamSprite>(0)
            {
                Origin = Origin.Center,
                Enabled = false,
                Visible = false,
            };

            AddChild(_gleamOverlaySpriteBatch);

            // Populate sprite batch.
            for (int i = 0; i < 2; ++i)
            {
                var sprite = new GleamSprite
                {
                    Origin = Origin.Center,
                    IsVisible = false,
                };

                // Add the sprite to the control.
                _gleamOverlaySpriteBatch.Add(sprite);
            }

            // Sync the control's draw list with its child collection.
            _gleamOverlaySpriteBatch.Snapshot();
        }

        public override void Measure()
        {
            base.Measure();

            // Both children are two thirds of the button; a 90 x 90 button gives 60 x 60.
            _valueLabel.Size = new Size(Size.Width * 2 / 3, Size.Height * 2 / 3);
            _gleamOverlaySpriteBatch.Size = new Size(Size.Width * 2 / 3, Size.Height * 2 / 3);
        }

        public override void Arrange()
        {
            base.Arrange();

            var buttonCenter = RenderBounds.Center.ToVector2();

            // Both children use Origin.Center, so setting their positions to the button centre
            // centres them.
            _valueLabel.Position = buttonCenter;
            _gleamOverlaySpriteBatch.Position = buttonCenter;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Optimization: Only call label setters on full-second boundaries.
            if (gameTime.TotalGameTime > _nextCountdownUpdate)
            {
                // The countdown shows only while the event is active and the player has met the
                // level requirement; otherwise the caption is cleared.
                if (Event.IsActive && _hasMetRequirements)
                {
                    var remainingTime = Event.GetTimeRemaining();
                    if (remainingTime > TimeSpan.Zero)
                    {
                        // Hours are counted in total, so 26 h 5 min 9 s reads "26:05:09".
                        Caption = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}:{1:00}:{2:00}",
                            Math.Floor(remainingTime.TotalHours), remainingTime.Minutes, remainingTime.Seconds);
                    }
                    else
                    {
                        Caption = null;
                    }
                }
                else
                {
                    Caption = null;
                }

                // Event.Update runs once per tick here, whatever the caption shows.
                Event.Update();

                _nextCountdownUpdate = CountdownSynchronizer.Default.NextUpdateGameTime;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // In the Starting state the coin background is drawn over the base button image, with
            // the value label above it.
            if (_drawState == DrawState.Starting)
            {
                var bounds = RenderBounds;
                var center = bounds.Center.ToVector2();
                context.DrawTexture(Theme.CoinBackgroundTexture, center, Theme.ImageTintColor * Opacity, Angle.Zero, origin: Origin.Center, scale: new Vector2(0.75f));
            }

            if (_drawState == DrawState.InProgress)
            {
                // A local copy is taken; it is null until the first InProgress update has
                // allocated the bars.
                var bars = _bars;
                if (bars != null)
                {
                    context.DrawRectangle(bars[0].Bounds, bars[0].Color);
                    context.DrawRectangle(bars[1].Bounds, bars[1].Color);
                    context.DrawRectangle(bars[2].Bounds, bars[2].Color);
                    context.DrawRectangle(bars[3].Bounds, bars[3].Color);
                }
            }
            else if (_drawState == DrawState.Starting)
            {
                if (_hasMetRequirements)
                {
                    var bounds = RenderBounds;
                    var position = new Vector2(bounds.Right - 12, bounds.Top + 15);
                    context.DrawTexture(Theme.CounterBackgroundTexture, position, Theme.CounterBackgroundColor * Opacity, Angle.Zero, origin: Origin.Center, scale: new Vector2(0.75f));
                    context.DrawTexture(Theme.TicketTexture, new Vector2(position.X, position.Y), Theme.CounterForegroundColor * Opacity, Angle.Zero, origin: Origin.Center, scale: new Vector2(0.5f));
                }
            }
            else if (_drawState == DrawState.Complete)
            {
                if (_winningTeamTexture != null)
                {
                    var bounds = RenderBounds;
                    var center = bounds.Center.ToVector2();
                    context.DrawTexture(_winningTeamTexture,
                        center,
                        _winningTeamColor * Opacity, Angle.Zero,
                        origin: Origin.Center,
                        scale: Vector2.One);
                }
            }
        }

        public void UpdateState()
        {
            var journey = Journey.Main;
            _hasMetRequirements = journey.FurthestLevelIndex > 50;

            // Update DrawState.
            if (journey.FurthestLevelIndex < 20)
            {
                _drawState = DrawState.None;
            }
            else if (Event.IsOpen && Event.TicketCount == 0)
            {
                UpdateStarting();
            }
            else if (Event.IsActive)
            {
                UpdateProgress();
            }
            else if (Event.IsComplete)
            {
                UpdateComplete();
            }
            else
            {
                _drawState = DrawState.None;
            }

            // The value label is visible only in the Starting state.
            _valueLabel.Visible = _drawState == DrawState.Starting;

            // Sparkle is set only when it changes, because setting it to true restarts every
            // gleam.
            if (_drawState == DrawState.Complete && _winningTeamTexture != null)
            {
                if (!Sparkle)
                {
                    Sparkle = true;
                }
            }
            else if (Sparkle)
            {
                Sparkle = false;
            }
        }

        private void UpdateStarting()
        {
            _drawState = DrawState.Starting;

            // Update caption.
            _valueLabel.Text = EventManager.GetAbbreviatedValue(Event.EventValue);
        }

        private void UpdateProgress()
        {
            _drawState = DrawState.InProgress;

            // Update bars.
            var eventManager = Event;
            var highScore = eventManager.GetHighScore();
            // The bars fill a centred square whose side is four bar widths; a 100 px wide button
            // gives 12 px bars in a 48 px square centred at (50, Height/2).
            int minimumBarWidth = Size.Width / 2 / 4;
            int barWidth = minimumBarWidth * 4;
            var barLocation = new Point(Size.Width / 2, Size.Height / 2);
            var barsBounds = new Rectangle(
                barLocation.X - barWidth / 2,
                barLocation.Y - barWidth / 2,
                barWidth,
                barWidth);
            var bars = _bars ?? (_bars = new HistogramBar[4]);

            // Bars run left to right for teams 4, 2, 3 and 1, each coloured with TeamColors[teamId
            // - 1].
            bars[0].Color = Theme.TeamColors[3];
            bars[0].Score = eventManager.Team4Score;
            bars[1].Color = Theme.TeamColors[1];
            bars[1].Score = eventManager.Team2Score;
            bars[2].Color = Theme.TeamColors[2];
            bars[2].Score = eventManager.Team3Score;
            bars[3].Color = Theme.TeamColors[0];
            bars[3].Score = eventManager.Team1Score;

            // Each bar rises from the bottom of the square, with its height set by GetBarHeight.
            var height = GetBarHeight(barsBounds.Height, bars[0].Score, highScore);
            bars[0].Bounds = new Rectangle(barsBounds.Left, barsBounds.Bottom - height, minimumBarWidth, height);

            height = GetBarHeight(barsBounds.Height, bars[1].Score, highScore);
            bars[1].Bounds = new Rectangle(barsBounds.Left + minimumBarWidth, barsBounds.Bottom - height, minimumBarWidth, height);

            height = GetBarHeight(barsBounds.Height, bars[2].Score, highScore);
            bars[2].Bounds = new Rectangle(barsBounds.Left + 2 * minimumBarWidth, barsBounds.Bottom - height, minimumBarWidth, height);

            height = GetBarHeight(barsBounds.Height, bars[3].Score, highScore);
            bars[3].Bounds = new Rectangle(barsBounds.Left + 3 * minimumBarWidth, barsBounds.Bottom - height, minimumBarWidth, height);

            if (Event.IsActive)
            {
                // While the event is active, the next Update refreshes the caption at once.
                _nextCountdownUpdate = TimeSpan.MinValue;
            }
            else
            {
                _nextCountdownUpdate = TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// Scales a score to a bar height, truncating and clamping the result to 1..maxHeight. With
        /// maxHeight 48, score 30 and highScore 120, the height is 12. A score of 0 still gives a 1
        /// px bar, and a high score of 0 or less makes every bar 1 px.
        /// </summary>
        private int GetBarHeight(int maxHeight, double score, double highScore)
        {
            if (highScore <= 0) // avoid divide by zero
            {
                return 1;
            }

            return MathHelper.Clamp((int)(maxHeight * (score / highScore)), 1, maxHeight);
        }

        private void UpdateComplete()
        {
            _drawState = DrawState.Complete;

            var winningTeamIndex = Event.WinningTeamId;
            // Team ids 1 to 4 map to TeamIconTextures[id - 1]. Any other id leaves no texture, so
            // nothing is drawn and sparkle stays off.
            if (winningTeamIndex >= 1 && winningTeamIndex <= 4)
            {
                _winningTeamTexture = Theme.TeamIconTextures[Event.WinningTeamId - 1];
                _winningTeamColor = Color.White;
            }
            else
            {
                _winningTeamTexture = null;
            }
        }

        public override void Show()
        {
            base.Show();
            // Showing the button reapplies the label visibility for the current state.
            _valueLabel.Visible = _drawState == DrawState.Starting;
        }

        public override void ApplyThemeMode()
        {
            base.ApplyThemeMode();
            _valueLabel.ForegroundColor = Theme.DialogTextColor;
        }

        /// <summary>
        /// Score, screen rectangle and colour of one bar in the InProgress state.
        /// </summary>
        private struct HistogramBar
        {
            internal int Score;
            internal Rectangle Bounds;
            internal AppColor Color;

            internal HistogramBar(int score, Rectangle bounds, AppColor color)
            {
                Score = score;
                Bounds = bounds;
                Color = color;
            }
        }

        /// <summary>
        /// Chosen by UpdateState and read by Draw to decide what is layered over the base button.
        /// </summary>
        private enum DrawState
        {
            None,
            Starting,
            InProgress,
            Complete,
        }
    }
}
