namespace MatchSolitaire.View
{
    using System;
    using System.Threading.Tasks;
    using NorreTo.Game;
    using Microsoft.Xna.Framework;
    using global::MatchSolitaire.Model;
    using global::MatchSolitaire.ViewModel;

    /// <summary>
    /// Provides an animation where cards fall off the screen.
    /// </summary>
    public sealed class CardFallView
    {
        /// <summary>
        /// Zero means the completion fires exactly when the last card finishes. A positive value
        /// would complete the task that much before the last card lands.
        /// </summary>
        private static readonly TimeSpan EarlyFinishDuration = TimeSpan.FromMilliseconds(0);

        private SpriteBatch<CardView> _gameOverSpriteBatch;
        private GameTimer _gameTimer;
        private FastRandom _random;
        private TaskCompletionSource<bool> _tcs;

        /// <summary>
        /// Initializes a new instance of the <see cref="CardFallView"/> class.
        /// </summary>
        public CardFallView()
        {
            _random = new FastRandom();
            _gameOverSpriteBatch = new SpriteBatch<CardView>(0);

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
        /// Updates the view.
        /// </summary>
        /// <param name="gameTime">Time elapsed since the last frame.</param>
        public void Update(GameTime gameTime)
        {
            _gameTimer.Update(gameTime);
            _gameOverSpriteBatch.Update(gameTime);
        }

        /// <summary>
        /// Draws the view.
        /// </summary>
        /// <param name="context">The draw context used to draw the view.</param>
        /// <param name="gameTime">Time elapsed since the last frame.</param>
        public void Draw(DrawContext context, GameTime gameTime)
        {
            _gameOverSpriteBatch.Draw(context, gameTime);
        }

        /// <summary>
        /// Starts the animation.
        /// </summary>
        /// <param name="game">Model for a card game.</param>
        /// <param name="windowBounds">The bounds of the game window.</param>
        /// <param name="cardSize">The size of the cards to display.</param>
        /// <returns>A task.</returns>
        public async Task StartAnimationAsync(CardGame game, Rectangle windowBounds, Size cardSize)
        {
            await this.DoCardFallAnimation(game, windowBounds, cardSize);
        }

        /// <summary>
        /// Stops the animation.
        /// </summary>
        public void StopAnimation()
        {
            _gameTimer.Clear();
            _gameOverSpriteBatch.Clear();

            this.CompleteTask(false);
        }

        /// <summary>
        /// Applies the current theme mode.
        /// </summary>
        public void ApplyThemeMode()
        {
        }

        #region Game Over Animation

        /// <summary>
        /// Rebuilds the batch from every card on the board and gives each one a random fall.
        /// Returns a task that completes with true when the slowest card finishes, or with false if
        /// it is stopped or replaced first.
        /// </summary>
        private Task DoCardFallAnimation(CardGame game, Rectangle windowBounds, Size cardSize)
        {
            TaskCompletionSource<bool> tcs = this.CreateTask();

            CardGame newGame = game;

            // Drops the card views left from a previous run so they are not animated a second
            // time.
            _gameOverSpriteBatch.Clear();

            // Add the other cards and prepare a fall animation
            bool showDebugCards = true;

            // Add cards to new group
            for (int amount = 0; amount < 1; amount++)
            {
                foreach (Card card in newGame.Board.AllCards)
                {
                    // This flips the cards of the passed game itself, since newGame is the same
                    // reference.
                    card.IsFaceDown = false;
                    CardView cardView = new CardView(card)
                    {
                        ShowSuit = showDebugCards,
                        Size = cardSize,
                        ShowShadow = true,
                        IsVisible = true,
                    };

                    _gameOverSpriteBatch.Add(cardView);
                }
            }

            _gameOverSpriteBatch.Snapshot();
            // The area starts one card height above the window top, so every card begins off
            // screen.
            Rectangle cardBounds = new Rectangle(windowBounds.Left, windowBounds.Top - cardSize.Height, windowBounds.Right, windowBounds.Bottom + (2 * cardSize.Height));

            // Setup fall animation
            TimeSpan longestDelay = TimeSpan.Zero;
            float dropSpeed = 4;

            foreach (CardView cardView in _gameOverSpriteBatch)
            {
                // The destination keeps the same X, so each card falls straight down, then spins.
                Vector2 sourcePosition = new Vector2(_random.Next(cardBounds.Left, cardBounds.Right), cardBounds.Top);
                Vector2 destinationPosition = new Vector2(sourcePosition.X, cardBounds.Bottom + cardSize.Height);

                // With dropSpeed 4, the start delay is 0 to 400 ms.
                TimeSpan delay = TimeSpan.FromMilliseconds(_random.Next(0, (int)(100 * dropSpeed)));
                // With dropSpeed 4, this is 300 to 400 ms plus 200 ms, so each fall lasts about
                // 500 to 600 ms.
                TimeSpan duration = TimeSpan.FromMilliseconds(_random.Next((int)(75 * dropSpeed), (int)(100 * dropSpeed)) + 50 * dropSpeed);

                // This tracks the latest finish time of any card, so completion waits for the
                // slowest one.
                if (delay + duration > longestDelay)
                {
                    longestDelay = delay + duration;
                }

                // The card is hidden when its fall ends, so it does not stay drawn at its
                // destination.
                cardView.TranslateFrom(sourcePosition, destinationPosition, delay, duration, null, () =>
                {
                    cardView.IsVisible = false;
                }, new ExponentialEase(3F, EasingMode.EaseIn));

                // The rotation shares the fall's delay and duration, so the spin ends as the card
                // leaves. The spin is a random -180 to 180 degrees.
                cardView.RotateFrom(Angle.Zero, Angle.FromDegrees(_random.Next(-180, 180)), delay, duration, null, null, new CubicEase(EasingMode.EaseIn));
            }

            // The guard keeps the subtraction from producing a negative or zero delay.
            if (longestDelay > EarlyFinishDuration)
            {
                longestDelay -= EarlyFinishDuration;
            }

            // If StopAnimation has already cleared the timer, this callback never runs.
            _gameTimer.Delay(longestDelay, () =>
            {
                this.CompleteTask(true);
            });

            // The falling sound starts 250 ms after setup, whatever the card timings are.
            _gameTimer.DelayMilliseconds(250, () =>
            {
                SoundService.Instance.Play(this.Theme.CardsFallingSound);
            });

            return tcs.Task;
        }

        /// <summary>
        /// A task still pending from an earlier run is resolved with false before it is replaced,
        /// so its awaiters do not hang.
        /// </summary>
        private TaskCompletionSource<bool> CreateTask()
        {
            var tcs = _tcs;

            if (tcs != null)
            {
                tcs.SetResult(false);
            }

            tcs = new TaskCompletionSource<bool>();
            _tcs = tcs;
            return tcs;
        }

        /// <summary>
        /// The field is cleared before SetResult. A second call is then a no-op instead of throwing
        /// on an already completed task. A continuation that starts a new animation during
        /// SetResult also keeps its new task.
        /// </summary>
        private void CompleteTask(bool success)
        {
            var tcs = _tcs;

            if (tcs != null)
            {
                _tcs = null;
                tcs.SetResult(success);
            }
        }
        #endregion
    }
}
