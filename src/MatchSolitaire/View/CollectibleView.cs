namespace MatchSolitaire.View
{
    using System;
    using NorreTo.Game;
    using Microsoft.Xna.Framework;
    using global::MatchSolitaire.ViewModel;

    /// <summary>
    /// Provides a collectible displayed in the profile.
    /// </summary>
    public sealed class CollectibleView : Control, ITapGestureDelegate
    {
        /// <summary>
        /// The lock in StartAnimation and StopAnimation guards the sprite sheet and transition
        /// fields below.
        /// </summary>
        private CollectibleTheme _theme;
        private TapGestureRecognizer _tapRecognizer;
        private GameTimer _gameTimer;
        private GameTimer _musicTimer;
        private SpriteSheetAnimation _spriteSheetAnimation;
        private SpriteSheetAnimation _transitionAnimation;
        private Vector2 _framePosition;
        private Vector2 _frameScale;
        private bool _shouldTransition;

        /// <summary>
        /// The action delegate that is executed when the view is long pressed.
        /// </summary>
        public Action LongPressAction;

        private TextureAsset ActiveTexture;
        private readonly object _syncObject = new object();
        private bool _hasFocus;
        private SoundEffectAsset _themeMusic;
        private bool _isThemeMusicStarting;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectibleView"/> class.
        /// </summary>
        /// <param name="theme">The collectible theme.</param>
        public CollectibleView(CollectibleTheme theme)
        {
            if (theme == null)
            {
                throw new ArgumentNullException(nameof(theme));
            }

            _theme = theme;
            _tapRecognizer = new TapGestureRecognizer(this);
            _gameTimer = new GameTimer();
            _musicTimer = new GameTimer();

            ForegroundColor = Color.White;
            HitTestVisible = true;
            ActiveTexture = theme.PrimaryTexture;
        }

        private ThemeManager Theme
        {
            get
            {
                return ThemeManager.Instance;
            }
        }

        /// <summary>
        /// Gets or sets the collectible theme.
        /// </summary>
        public CollectibleTheme CollectibleTheme
        {
            get
            {
                return _theme;
            }

            // Null throws, and assigning the same theme does nothing. A real change arms the smoke
            // transition so the stop below plays it as the old theme leaves.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value != _theme)
                {
                    if (_theme != null)
                    {
                        if (_transitionAnimation == null)
                        {
                            // The smoke animation is created and loaded once, then reused by later
                            // transitions.
                            _transitionAnimation = new SpriteSheetAnimation(this.Theme.SmokeAnimationTexture, 30);
                            _transitionAnimation.Load();
                        }

                        _shouldTransition = true;
                    }

                    // This must run before _theme is replaced, so the old theme's sprite sheet is
                    // the one unloaded.
                    this.StopAnimation();

                    _theme = value;
                    this.ActiveTexture = value.PrimaryTexture;
                }
            }
        }

        /// <summary>
        /// Gets the underlying collectible.
        /// </summary>
        public Model.Collectible Collectible
        {
            get
            {
                return _theme.Collectible;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the theme is unlocked.
        /// </summary>
        public bool IsUnlocked
        {
            get
            {
                return _theme.IsUnlocked;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the animation sprite sheet is animating.
        /// </summary>
        public bool IsAnimating
        {
            get
            {
                // This is false when no sprite sheet is loaded.
                return _spriteSheetAnimation?.IsAnimating ?? false;
            }
        }

        /// <summary>
        /// Gets a value indicating if the view is displaying a mythical item.
        /// </summary>
        public bool IsMythical
        {
            get
            {
                return _theme.IsMythical;
            }
        }

        /// <summary>
        /// Gets or sets the action delegate that is executed when a tap gesture is begun.
        /// </summary>
        public Action BeginTapAction { get; set; }

        /// <summary>
        /// Gets or sets the action delegate that is executed when the view is tapped.
        /// </summary>
        public Action TappedAction { get; set; }

        /// <summary>
        /// Gets or sets the action delegate that is executed when the quote should be shown.
        /// </summary>
        public Action ShowQuoteAction { get; set; }

        /// <summary>
        /// Update the focus state.
        /// </summary>
        /// <param name="focus">A value indicating whether the view is focused.</param>
        public void Focus(bool focus)
        {
            // Only a change of focus acts. Losing focus stops without the poof sound.
            if (focus != _hasFocus)
            {
                if (focus)
                {
                    this.AutostartAnimation();
                }
                else
                {
                    this.StopAnimation(true);
                }

                // Clearing this makes the next tap start the intro rather than the loop, because
                // the loop is chosen only right after the intro.
                _themeMusic = null;
                _hasFocus = focus;
            }
        }

        /// <summary>
        /// Start the animation sprite sheet animation when the control is focused and the theme is mythical.
        /// </summary>
        public void AutostartAnimation()
        {
            if (this.IsMythical && this.IsUnlocked)
            {
                this.StartAnimation();
            }
        }

        /// <summary>
        /// Start the animation sprite sheet animation.
        /// </summary>
        public void StartAnimation()
        {
            // The sprite sheet is loaded once from the theme and restarted on every call.
            // Non-mythical themes also play the smoke and the poof, and arm _shouldTransition so
            // stopping plays the smoke again.
            lock (_syncObject)
            {
                if (_theme.AnimationSpriteSheet != null)
                {
                    if (_spriteSheetAnimation == null)
                    {
                        _spriteSheetAnimation = _theme.AnimationSpriteSheet;
                        _spriteSheetAnimation.Load();
                    }

                    _spriteSheetAnimation.StartAnimation(true);

                    if (!this.IsMythical)
                    {
                        // Run transition animation
                        if (_transitionAnimation == null)
                        {
                            _transitionAnimation = new SpriteSheetAnimation(this.Theme.SmokeAnimationTexture, 30);
                            _transitionAnimation.Load();
                        }

                        _transitionAnimation.StartAnimation(false);
                        SoundService.Instance.Play(this.Theme.PoofSound, 1, false);
                        _shouldTransition = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the animation if the sprite sheet animation is running.
        /// </summary>
        public override void StopAnimation()
        {
            this.StopAnimation(false);
        }

        /// <summary>
        /// Stops the animation if the sprite sheet animation is running.
        /// </summary>
        /// <param name="suppressAudio">A value indicating whether the poof audio should be suppressed.</param>
        public void StopAnimation(bool suppressAudio)
        {
            // Stop timers
            _gameTimer.Clear();
            _musicTimer.Clear();
            // Clearing the timers cancels the pending music start, so this flag must be reset
            // here. Otherwise canStartThemeMusic would stay false for good.
            _isThemeMusicStarting = false;

            // Taps switch to UnlockTexture, and stopping returns to the primary image.
            this.ActiveTexture = _theme.PrimaryTexture;

            SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1.5));

            lock (_syncObject)
            {
                if (_spriteSheetAnimation != null)
                {
                    // Unloading and nulling means the next StartAnimation loads the theme's sheet
                    // again.
                    _spriteSheetAnimation.StopAnimation();
                    _spriteSheetAnimation?.Unload();
                    _spriteSheetAnimation = null;
                }

                // The exit smoke plays only if a transition was armed. The flag is then reset, so
                // it plays once per start.
                if (_shouldTransition && _transitionAnimation != null)
                {
                    _transitionAnimation.StartAnimation(false);

                    if (!suppressAudio)
                    {
                        SoundService.Instance.Play(this.Theme.PoofSound, 1, false);
                    }
                }

                _shouldTransition = false;
            }

            base.StopAnimation();
        }

        /// <summary>
        /// Loads the control.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // This is subscribed in Load and removed in Unload. An extra Load without an Unload
            // would invoke LongPressAction twice.
            _tapRecognizer.LongPressed += this.TapRecognizer_LongPressed;
        }

        /// <summary>
        /// Unloads the control.
        /// </summary>
        public override void Unload()
        {
            base.Unload();

            _tapRecognizer.LongPressed -= this.TapRecognizer_LongPressed;
        }

        /// <summary>
        /// Measures the size of the control.
        /// </summary>
        public override void Measure()
        {
            base.Measure();

            // This fits a 320 by 320 frame uniformly. For example, a 160 by 240 control gives
            // Min(0.5, 0.75) = 0.5.
            _frameScale = new Vector2(Math.Min(this.Size.Width / 320F, this.Size.Height / 320F));
        }

        /// <summary>
        /// Arranges the control.
        /// </summary>
        public override void Arrange()
        {
            base.Arrange();

            // The frame is anchored at the bottom centre of the control.
            _framePosition = new Vector2(
                this.Size.Width / 2,
                this.Size.Height);
        }

        /// <summary>
        /// Updates the control.
        /// </summary>
        /// <param name="gameTime">Time elapsed since the last update.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);
            _musicTimer.Update(gameTime);
            _spriteSheetAnimation?.Update(gameTime);
            _transitionAnimation?.Update(gameTime);

            _tapRecognizer.Update(gameTime);
        }

        /// <summary>
        /// Draws the control.
        /// </summary>
        /// <param name="context">The draw context used to draw the control.</param>
        /// <param name="gameTime">Time elapsed since the last frame.</param>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            if (this.Opacity > 0F)
            {
                Rectangle bounds = this.RenderBounds;

                Vector2 framePosition = _framePosition;

                TextureAsset animationTexture;
                Rectangle? animationSource;
                Vector2 animationOrigin;

                if (_spriteSheetAnimation != null && _spriteSheetAnimation.IsAnimating)
                {
                    animationTexture = _spriteSheetAnimation.Texture;
                    animationSource = _spriteSheetAnimation.CurrentFrame.SourceRectangle;
                    // An X of 160 is half the 320-wide frame used in Measure, so the image centres
                    // on the bottom-centre anchor.
                    animationOrigin = _spriteSheetAnimation.CurrentFrame.Origin + new Vector2(160, 328);
                }
                else
                {
                    animationTexture = ActiveTexture;
                    animationSource = null;
                    animationOrigin = new Vector2(160, 408);
                }

                // Locked items are drawn as a black silhouette, lighter (25%) on short controls
                // and darker (85%) otherwise.
                bool isPhone = Size.Height < 320;

                if (animationTexture != null)
                {
                    Vector2 animationScale = _frameScale;
                    Color animationColor = IsUnlocked ? this.Theme.ImageTintColor : (Color.Black * (isPhone ? 0.25F : 0.85F));
                    context.DrawTexture(animationTexture, framePosition, animationColor * Opacity, Angle.Zero, animationOrigin, animationScale, FlipOptions.None, animationSource);
                }

                if (_transitionAnimation != null && _transitionAnimation.IsAnimating)
                {
                    // The smoke is drawn over the image at full white, and it ignores Opacity.
                    context.DrawTexture(_transitionAnimation.Texture, framePosition, Color.White, Angle.Zero, _transitionAnimation.CurrentFrame.Origin + new Vector2(160, 328), _frameScale, FlipOptions.None, _transitionAnimation.CurrentFrame.SourceRectangle);
                }
            }
        }

        /// <summary>
        /// Handles a pointer event.
        /// </summary>
        /// <param name="e">The pointer event arguments.</param>
        /// <returns>A value indicating whether the event was handled.</returns>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            return _tapRecognizer.HandlePointerEvent(e);
        }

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
            this.BeginTapAction?.Invoke();
        }

        void ITapGestureDelegate.OnEndGesture()
        {
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            this.TappedAction?.Invoke();

            this.DoTappedAction();
        }

        /// <summary>
        /// Performs the <see cref="ITapGestureDelegate.OnTapped(TappedEventArgs)"/> operation.
        /// </summary>
        private void DoTappedAction()
        {
            // Locked or disabled collectibles ignore taps.
            if (this.IsUnlocked && this.Enabled)
            {
                this.ActiveTexture = _theme.UnlockTexture;

                // IsAnimating is read before StartAnimation below, so the quote is shown only when
                // the animation was already running before this tap.
                if (this.IsAnimating && _theme.HasQuotes)
                {
                    // The animation was already running; parent should perform a flip animation now
                    this.ShowQuoteAction?.Invoke();
                }

                if (!this.IsAnimating)
                {
                    this.StartAnimation();
                }

                // Only the voiceover and the no-music auto-stop from earlier taps are dropped
                // here. _musicTimer is cleared only when new music starts, so music already
                // playing is not cut off.
                _gameTimer.Clear();

                TimeSpan totalDelay;
                TimeSpan voiceoverDelay = TimeSpan.FromMilliseconds(150);

                // Music starts only if none is starting or playing, so rapid taps do not restart
                // it.
                bool canStartThemeMusic = !_isThemeMusicStarting && (_themeMusic == null || !_themeMusic.IsPlaying);
                // This is computed before _themeMusic is reassigned. The loop follows only a tap
                // where the intro was the last music started.
                bool shouldPlayLoop = _theme.LoopSound != null && _themeMusic == _theme.IntroSound;

                // Start voiceover
                var voiceover = _theme.GetNextSound();

                if (voiceover != null)
                {
                    // The voiceover itself plays at a fixed 150 ms. The music waits a further
                    // intro delay for that voiceover.
                    voiceoverDelay += _theme.GetMusicIntroDelay(voiceover);

                    _gameTimer.Delay(TimeSpan.FromMilliseconds(150), () =>
                    {
                        SoundService.Instance.Play(voiceover);
                    });
                }

                if (canStartThemeMusic)
                {
                    SoundEffectAsset themeMusic;
                    bool loop;

                    if (shouldPlayLoop)
                    {
                        themeMusic = _theme.LoopSound;
                        loop = _theme.IsLoopedAudio;

                        if (themeMusic == null)
                        {
                            themeMusic = _theme.IntroSound;
                            loop = false;
                        }
                    }
                    else
                    {
                        themeMusic = _theme.IntroSound;
                        loop = false;
                    }

                    _themeMusic = themeMusic;

                    // Load, start, and stop theme
                    if (themeMusic != null)
                    {
                        // For example, with a 150 ms delay, 8 s of looped music gives a stop at
                        // 0.15 + 8 + 4 = 12.15 s.
                        totalDelay = voiceoverDelay + themeMusic.Duration;

                        if (loop)
                        {
                            totalDelay += TimeSpan.FromSeconds(themeMusic.Duration.TotalSeconds / 2.0);
                        }

                        _isThemeMusicStarting = true;
                        _musicTimer.Clear();

                        _musicTimer.Delay(voiceoverDelay, () =>
                        {
                            _isThemeMusicStarting = false;
                            SoundPlayerQueue.Default.Play(themeMusic, loop);
                        });

                        // At the end, mythical items only fade the music and keep animating.
                        // Others stop everything.
                        _musicTimer.Delay(totalDelay, () =>
                        {
                            if (this.IsMythical)
                            {
                                SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1.5));
                            }
                            else
                            {
                                this.StopAnimation();
                            }
                        });
                    }
                    else
                    {
                        // We don't have music, so stop after a total duration expires
                        totalDelay = TimeSpan.FromSeconds(4.75);

                        // With no music, only non-mythical items stop on their own, after 4.75 s.
                        if (!this.IsMythical)
                        {
                            _gameTimer.Delay(totalDelay, () =>
                            {
                                this.StopAnimation();
                            });
                        }
                    }
                }
            }
        }

        private void TapRecognizer_LongPressed(object sender, EventArgs e)
        {
            if (this.LongPressAction != null)
            {
                this.LongPressAction();
            }
        }

        /// <summary>
        /// Refreshes the view after the player's statistics changed; the unlocked state is read from the theme.
        /// </summary>
        public void UpdatePlayerStatistics(PlayerStatistics playerStatistics)
        {
            Invalidate();
        }

        /// <summary>
        /// Returns the total duration of the animation required to unlock a collectible.
        /// </summary>
        /// <returns>The total animation duration.</returns>
        public TimeSpan GetTotalAnimationDuration()
        {
            // This is the unlock sound with 150 ms before and after, plus the intro length, and
            // never less than 2 s. For example, a 1 s unlock and 3 s intro give 4.3 s. With no
            // unlock sound and a 1.5 s intro, the result is clamped to 2 s.
            TimeSpan totalDuration = TimeSpan.Zero;

            // Total duration until quote starts playing
            TimeSpan voiceoverDelay = TimeSpan.FromMilliseconds(150);

            // Play unlock sound effect after voiceover delay. Wait a bit for unlock animations.
            SoundEffectAsset unlockSound = _theme.UnlockSound;

            if (unlockSound != null)
            {
                totalDuration = voiceoverDelay + unlockSound.Duration + TimeSpan.FromMilliseconds(150);
            }

            // Play voiceover and theme music after delay
            SoundEffectAsset themeMusic = _theme.IntroSound;

            if (themeMusic != null)
            {
                totalDuration += themeMusic.Duration;
            }

            if (totalDuration < TimeSpan.FromSeconds(2))
            {
                totalDuration = TimeSpan.FromSeconds(2);
            }

            return totalDuration;
        }
    }
}
