/*
 * Shows and clears on-screen hints for the play scene, updates the seed and title text, replays
 * scripted moves, and flies collectibles out of cards. ShowHint puts up instruction text and hands
 * off to ClearHintAfter, which records a clear condition, a clear time and the _isShowingHint
 * flag. ClearHints later tears all hint visuals down when its own argument is satisfied.
 * StartPlaybackAsync disables input and, for each move, runs select, move, fly and deselect steps,
 * with awaited delays on the game timer between them. FlyCollectibleTo shatters a card, reuses the
 * next sprite from a rotating pool, and after a short delay sends it to a power-up button or off
 * the top of the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorreTo.Game;
using MatchSolitaire.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Represents a playable scene.
    /// </summary>
    public sealed partial class PlayView : Control
    {
        /// <summary>
        /// Fixed 500 ms threshold, named for long-press detection.
        /// </summary>
        private static readonly TimeSpan LongPressDelay = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// In ClearHints, Any clears at once, HasMoves clears once the game has at least one move,
        /// and Timer clears once game time reaches _hintClearTime. Manual and MoveCompleted match
        /// none of its branches, so passing them leaves the hint up.
        /// </summary>
        enum ClearHintCondition
        {
            Any,
            Manual,
            Timer,
            HasMoves,
            MoveCompleted,
        }

        enum RoundedBoxState
        {
            Hidden,
            StacksTopRow,
            FreeCells,
            CollectionArea,
        }

        /// <summary>
        /// Mutable per-touch selection state; every field starts at its default except PointerId,
        /// which starts at -1 so a fresh instance does not hold pointer 0.
        /// </summary>
        sealed class SelectionInfo
        {
            public CardStackView StackView;
            public CardView CardView;
            public bool CanTap;
            public bool CanDrag;
            public bool IsDragging;
            public Vector2 DragOrigin;
            public Vector2 DragOffset;
            public Vector2 DropOffset;
            public bool DidSelect;
            public bool DidMatch;
            public bool IsTouchInProgress;
            public bool IsStationary;
            public bool IsTopCard;
            public bool DidLongPress;
            public DateTime LongPressTimestamp;
            public CardStackView LockedStack;
            public int PointerId = -1;
        }

        /// <summary>
        /// Does nothing unless the hint button is visible. An expanded button gets autoplay wording
        /// and a pointer with an extra offset; a collapsed one gets hint wording. The stuck flag
        /// only picks between the present and conditional phrasing. Each hint passes Any with 3 s,
        /// which ShowHint turns into a 3 s Timer clear.
        /// </summary>
        private void ShowStuckHint(bool stuck)
        {
            if (_hintButton.Visible)
            {
                if (_hintButton.IsExpanded)
                {
                    PointAtControl(_hintButton, new Vector2(0, 35f), new Vector2(50, 0));
                    if (stuck)
                    {
                        ShowHint(LocalizableString.Localize("IF YOU'RE STUCK, TRY THE AUTOPLAY BUTTON!"), ClearHintCondition.Any, TimeSpan.FromSeconds(3));
                    }
                    else
                    {
                        ShowHint(LocalizableString.Localize("IF YOU GET STUCK, TRY THE AUTOPLAY BUTTON!"), ClearHintCondition.Any, TimeSpan.FromSeconds(3));
                    }
                }
                else
                {
                    PointAtControl(_hintButton, new Vector2(0, 50f));
                    if (stuck)
                    {
                        ShowHint(LocalizableString.Localize("IF YOU'RE STUCK, TRY THE HINT BUTTON!"), ClearHintCondition.Any, TimeSpan.FromSeconds(3));
                    }
                    else
                    {
                        ShowHint(LocalizableString.Localize("IF YOU GET STUCK, TRY THE HINT BUTTON!"), ClearHintCondition.Any, TimeSpan.FromSeconds(3));
                    }

                    // HasShownStuckHint is read here before it is set below, so this reset happens
                    // only with the first stuck hint; moving it after that assignment would stop
                    // it from ever running.
                    if (!HintFlags.HasShownStuckHint.Value)
                    {
                        // Show autoplay button hint on next autoplay button activation, after the stuck hint
                        HintFlags.HasShownHintAutoplayButtonHint.Value = false;
                    }
                }

                // First-time bookkeeping shared by both button states: mark the stuck hint as seen
                // and, if stuck help was never shown, re-arm both rewind hints.
                if (!HintFlags.HasShownStuckHint.Value)
                {
                    // First time seeing stuck hint, mark it as seen
                    HintFlags.HasShownStuckHint.Value = true;

                    if (!HintFlags.HasShownStuckHelp.Value)
                    {
                        // Also, ensure we show the rewind hints in the future
                        HintFlags.HasShownRewindHint.Value = false;
                        HintFlags.HasShownRewindRedoHint.Value = false;
                    }
                }

                _didShowStuckHint = true;
            }
        }

        void OnUnmovableCardTouched()
        {
        }

        /// <summary>
        /// Resets the detector so detection starts counting afresh, then clears any pointer and
        /// hint before showing the notification.
        /// </summary>
        void OnFrenzyDetected()
        {
                FrenzyDetector.Instance.Reset();

                // Show the hint
                PointAtControl(null);
                ClearHints(ClearHintCondition.Any); // Clear any lingering hints
                // Hiding before showing restarts the notification even when it is already on
                // screen.
                this._notificationMessage.Hide();
                this._notificationMessage.Show();
                // Marks a hint as showing with a 3 s Timer, so a later ClearHints(Timer) also
                // hides the notification through its Visible check.
                this.ClearHintAfter(ClearHintCondition.Timer, TimeSpan.FromSeconds(3));
        }

        /// <summary>
        /// Taps are ignored during the tutorial.
        /// </summary>
        void GoalView_Tapped()
        {
            if (this._isInTutorial)
            {
                return;
            }

            if (this._clearHintCondition == ClearHintCondition.Manual)
            {
                this._clearHintCondition = ClearHintCondition.Any;
            }

            this.ShowObjectiveHint();
        }

        void ShowObjectiveHint()
        {
            this.ClearHints(ClearHintCondition.Any);
            // No duration is given, so the condition stays Any and _hintClearTime is MinValue; any
            // later ClearHints(Any) or ClearHints(Timer) removes it.
            this.ShowHint(LocalizableString.Formattable($"COLLECT {_game.MatchSize}-OF-A-KIND MATCHES TO WIN!"));
        }

        /// <summary>
        /// The pointer sits 70 px above the stock stack.
        /// </summary>
        void ShowDealHint()
        {
            this.PointAtSprite(_stockStackView, new Vector2(0, -70));
            this.ShowHint(LocalizableString.Localize("TAP THE DECK TO DEAL A ROW OF CARDS"));
            // Must come after ShowHint, which has already set the condition to Any; this overrides
            // it to Manual and leaves _hintClearTime at MinValue.
            this.ClearHintAfter(ClearHintCondition.Manual);
        }

        /// <summary>
        /// Plays any voice-over, shows the text, then records how the hint clears. A nonzero
        /// duration turns Any into Timer; for example, Any with 3 s at game time 10 s clears at 13
        /// s. A duration passed with any other condition is dropped by ClearHintAfter.
        /// </summary>
        void ShowHint(string text, ClearHintCondition clearHintCondition = ClearHintCondition.Any, TimeSpan minimumDuration = default(TimeSpan), VoiceOverKey voiceOverKey = VoiceOverKey.None, Vector2 translation = default(Vector2))
        {
            this.PlayVoiceOver(voiceOverKey);
            _instructionsView.Show(text, translation, false);
            if (minimumDuration != default(TimeSpan) && clearHintCondition == ClearHintCondition.Any)
            {
                clearHintCondition = ClearHintCondition.Timer;
            }
            this.ClearHintAfter(clearHintCondition, minimumDuration);
        }

        void ClearHintAfter(ClearHintCondition clearHintCondition, TimeSpan minimumDuration = default(TimeSpan))
        {
            if (clearHintCondition == ClearHintCondition.Timer)
            {
                // Absolute deadline on the game timer, measured from now.
                this._hintClearTime = this._gameTimer.TotalGameTime + minimumDuration;
            }
            else
            {
                // MinValue means a later Timer check passes immediately.
                this._hintClearTime = TimeSpan.MinValue;
            }

            this._clearHintCondition = clearHintCondition;
            this._isShowingHint = true;
        }

        /// <summary>
        /// Returns without touching the hint when none is showing or the requested condition is not
        /// yet met. Clearing resets the pointer, finger, rounded box, covered-card disabling,
        /// power-up flashing and both showing flags.
        /// </summary>
        void ClearHints(ClearHintCondition clearHintCondition = ClearHintCondition.Any)
        {
            if (this._isShowingHint)
            {
                bool clear = false;
                if (clearHintCondition == ClearHintCondition.Any)
                {
                    clear = true;
                }
                else if (clearHintCondition == ClearHintCondition.HasMoves)
                {
                    if (_game.MoveCount > 0)
                    {
                        clear = true;
                    }
                }
                else if (clearHintCondition == ClearHintCondition.Timer)
                {
                    if (_gameTimer.TotalGameTime >= _hintClearTime)
                    {
                        clear = true;
                    }
                }

                if (clear)
                {
                    this._fingerSprite.StopAnimation();
                    this._fingerSprite.IsVisible = false;
                    this._instructionsView.Hide();
                    this.PointAtControl(null);
                    // The state must be Hidden before ArrangeRoundedBox so the box is laid out as
                    // hidden.
                    this._roundedBoxState = RoundedBoxState.Hidden;
                    this.ArrangeRoundedBox();
                    // Re-enables covered cards before UpdateDisabledCards recomputes which cards
                    // are disabled.
                    this._disableCoveredCards = false;
                    this.UpdateDisabledCards();
                    this.FlashPowerUpButtons(false);
                    this._isShowingHint = false;
                    this._isShowingHelp = false;
                    this._hintClearTime = TimeSpan.MinValue;

                    if (this._notificationMessage.Visible)
                    {
                        this._notificationMessage.Hide();
                    }
                }
            }

            // Runs on every call, even when no hint was showing or the hint was kept.
            this.StopAvailableMovesAnimation();
        }

        /// <summary>
        /// Ignored during the tutorial; otherwise toggles between the detailed and short seed text.
        /// </summary>
        internal void SeedView_Tapped()
        {
            if (this._isInTutorial)
            {
                return;
            }

            this.SetSeedView(!this._showDetailedSeedView);
        }

        /// <summary>
        /// The flag is stored even when _seedView is null, so the next tap still toggles from the
        /// recorded mode.
        /// </summary>
        void SetSeedView(bool detailed)
        {
            if (this._seedView != null)
            {
                if (detailed)
                {
                    // Invariant formatting keeps the seed digits independent of the current
                    // culture; the result is the display form of the parameters, then '#', then
                    // the seed.
                    this._seedView.Text = FormattableString.Invariant($"{this._game.Parameters.ToString(CardGameParametersFormat.Display)} #{this._game.Seed}");
                }
                else
                {
                    this._seedView.Text = this.GetGameName();
                }
            }

            this._showDetailedSeedView = detailed;
        }

        /// <summary>
        /// Priority order: journey level, then game series (only when _levelInfo is set), then
        /// level generator keyed by the invariant seed string, then free play. A series without
        /// level info does not fall through to the generator. Any null or empty result falls back
        /// to parameters plus seed.
        /// </summary>
        string GetGameName()
        {
            string name = null;
            if (this._journeyLevel != null)
            {
                name = this._journeyLevel.Description;
            }
            else if (this._gameSeries != null)
            {
                GameSeriesLevelInfo levelInfo = this._levelInfo;
                if (levelInfo != null)
                {
                    name = this._gameSeries.GetLevelDescription(levelInfo);
                }
            }
            else if (this._levelGenerator != null)
            {
                name = this._levelGenerator.GetLevelDescription(_game.Seed.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (this._isFreePlay)
            {
                name = FormattableString.Invariant($"{this._game.Parameters.ToString(CardGameParametersFormat.Display)} #{this._game.Seed}");
            }

            if (string.IsNullOrEmpty(name))
            {
                name = FormattableString.Invariant($"{this._game.Parameters.ToString(CardGameParametersFormat.Display)} #{this._game.Seed}");
            }

            return name;
        }

        /// <summary>
        /// Games outside a series report 0.
        /// </summary>
        float GetPercentComplete()
        {
            if (this._gameSeries != null)
            {
                return this._gameSeries.GetPercentComplete();
            }

            return 0f;
        }

        /// <summary>
        /// Replays moves with timings scaled by speedMultiplier. For example, 0.5 gives 750 ms card
        /// flights, a 125 ms selection pause, a 250 ms wait after each move and a 225 ms star
        /// delay. Input stays disabled until the whole sequence ends.
        /// </summary>
        async Task StartPlaybackAsync(IEnumerable<CardMove> moves, double speedMultiplier)
        {
            this.Enabled = false;
            this.ClearHints(ClearHintCondition.Any);

            // Resets the goal counter to the current remaining count before any match updates it.
            this._goalView.ResetGoalCount(this._game.MatchesRemainingCount);
            await this._gameTimer.DelayAsync(TimeSpan.FromMilliseconds(500));

            // Speed up card flights
            CardStackView.SetCardAnimationDuration(TimeSpan.FromMilliseconds(1500 * speedMultiplier));

            // One list reused across moves; it is cleared at the start of each iteration.
            var selectedCards = new List<CardView>();
            foreach (var move in moves)
            {
                selectedCards.Clear();

                // Deal moves select nothing, so the list stays empty and the deselect loop below
                // skips them.
                if (move.MoveType != CardMoveType.Deal)
                {
                    foreach (var source in move.Sources)
                    {
                        // Top cards are read before the move is applied below.
                        var cardView = source.TopCard.View;
                        selectedCards.Add(cardView);
                        cardView.SortOrder = 100; // Show animations above all other cards.
                        cardView.IsSortOrderLocked = true;
                        cardView.IsSelected = true;
                    }
                }

                await this._gameTimer.DelayAsync(TimeSpan.FromMilliseconds(250 * speedMultiplier)); // Animate selection

                // Move
                if (!this._game.Move(move, false))
                {
                    throw new Exception(FormattableString.Invariant($"Invalid playback move. Game: {this._game}"));
                }

                // Particle effects
                if (move.MoveType == CardMoveType.Match)
                {
                    // Each lambda captures its own cardView, because C# foreach variables are
                    // scoped per iteration, so every delayed star effect uses its own card's
                    // color.
                    foreach (var cardView in selectedCards)
                    {
                        // Fly cards to goal
                        cardView.FlyTo(
                            this._goalView.Position - new Vector2(this._cardSize.Width / 2, 0),
                            speedMultiplier);

                        // Particle effects
                        this._gameTimer.DelayMilliseconds(450 * speedMultiplier, () =>
                        {
                            this._cardParticleEmitter.TriggerStarEffect(
                                this._goalView.Position + new Vector2(20, 50),
                                cardView.Color);
                        });
                    }

                    // The counter update is delayed by the same 450 × multiplier as the star
                    // effects, so both land together.
                    this._goalView.QueueGoalCount(this._game.MatchesRemainingCount, TimeSpan.FromMilliseconds(450 * speedMultiplier));
                }

                // Wait a moment after each move
                await this._gameTimer.DelayAsync(TimeSpan.FromMilliseconds(500 * speedMultiplier));

                // Deselect
                foreach (var cardView in selectedCards)
                {
                    cardView.IsSelected = false;
                    cardView.IsSortOrderLocked = false;
                    // Only matched cards are hidden, and only after the post-move wait has let
                    // their flight play.
                    if (move.MoveType == CardMoveType.Match)
                    {
                        // Make the card view invisible after it flies to the goal
                        cardView.IsVisible = false;
                    }
                }
            }

            // Restore animation speed
            CardStackView.ResetCardAnimationDuration();

            // Resume input processing
            this.Enabled = true;
        }

        /// <summary>
        /// Position is the card's centre, so the bounds subtract half the size; a card at (200,
        /// 300) sized 80×120 gives the rectangle (160, 240, 80, 120).
        /// </summary>
        void FlyCollectibleTo(CardView cardView, CollectibleTheme collectibleTheme)
        {
            // Show particle burst first
            var cardBounds = new Rectangle(
                (int) cardView.Position.X - (int) cardView.Size.Width / 2,
                (int) cardView.Position.Y - (int) cardView.Size.Height / 2,
                (int) cardView.Size.Width,
                (int) cardView.Size.Height);
            this._cardParticleEmitter.TriggerShatterEffect(cardBounds, cardView.Color);

            // The background and _levelTheme change only in journey mode and only when the theme
            // has a background resource.
            bool updateBackground = this.IsJourney && collectibleTheme.BackgroundResourceId != null;
            if (updateBackground)
            {
                this.PlayScene.ChangeBackground(collectibleTheme.BackgroundResourceId);
                _levelTheme = collectibleTheme;
            }

            // Fly a collectible from the card's position
            if (this._nextCollectibleSpriteIndex >= this._collectibleSprites.Length)
            {
                this._nextCollectibleSpriteIndex = 0;
            }
            var collectibleSprite = this._collectibleSprites[this._nextCollectibleSpriteIndex];
            this._nextCollectibleSpriteIndex++;

            collectibleSprite.StopAnimation(); // Does nothing if it's not animated
            collectibleSprite.Origin = Origin.Center;
            collectibleSprite.Scale = Vector2.One;
            // The sprite is 2.5 times the card size and is placed at the card's top-right corner,
            // offset from its centre.
            collectibleSprite.Size = new Size(
                (int) (this._cardSize.Width * 2.5f),
                (int) (this._cardSize.Height * 2.5f));
            collectibleSprite.Position =
                cardView.Position +
                new Vector2(this._cardSize.Width / 2, -this._cardSize.Height / 2);
            collectibleSprite.Texture = collectibleTheme.UnlockTexture;

            // Everything below runs 50 ms later, so the card stays visible until the sprite
            // appears.
            this._gameTimer.DelayMilliseconds(50, () =>
            {
                collectibleSprite.IsVisible = true;
                // When there is no unlock sound, the intro sound starts after a fixed 750 ms.
                // Otherwise the theme supplies the delay for the unlock sound it plays. Mythical
                // themes never play the intro.
                var soundDelay = TimeSpan.FromMilliseconds(750);
                if (collectibleTheme.UnlockSound != null)
                {
                    soundDelay = collectibleTheme.GetMusicIntroDelay(collectibleTheme.UnlockSound);
                    SoundService.Instance.Play(collectibleTheme.UnlockSound);
                }
                if (collectibleTheme.IntroSound != null && !collectibleTheme.IsMythical)
                {
                    this._gameTimer.Delay(soundDelay, () =>
                    {
                        SoundPlayerQueue.Default.Play(collectibleTheme.IntroSound);
                    });
                }

                // Each matching button target is used only when that button is visible. Otherwise
                // Coin and power-up ids rise off screen, and everything else floats up more
                // slowly. The fall target sits one eighth of the sprite height above the button; a
                // 200 px sprite stops 25 px above.
                if (collectibleTheme.CollectibleId == CollectibleId.Sink && this._powerUp2Button.Visible)
                {
                    collectibleSprite.SortOrder = 1;
                    collectibleSprite.FallTo(this._powerUp2Button.Position - new Vector2(0, collectibleSprite.Size.Height * 0.125f), 1.5);
                }
                else if (collectibleTheme.CollectibleId == CollectibleId.Wildcard && this._powerUp3Button.Visible)
                {
                    collectibleSprite.SortOrder = 1;
                    collectibleSprite.FallTo(this._powerUp3Button.Position - new Vector2(0, collectibleSprite.Size.Height * 0.125f), 1.5);
                }
                else if (collectibleTheme.CollectibleId == CollectibleId.Collect && this._powerUp4Button.Visible)
                {
                    collectibleSprite.SortOrder = 1;
                    collectibleSprite.FallTo(this._powerUp4Button.Position - new Vector2(0, collectibleSprite.Size.Height * 0.125f), 1.5);
                }
                else if (collectibleTheme.CollectibleId == CollectibleId.Hint && this._hintButton.Visible)
                {
                    collectibleSprite.SortOrder = 1;
                    collectibleSprite.FallTo(this._hintButton.Position - new Vector2(0, collectibleSprite.Size.Height*0.125f), 1.5);
                }
                else if (collectibleTheme.CollectibleId == CollectibleId.Coin ||
                         this.IsPowerUp(collectibleTheme.CollectibleId))
                {
                    collectibleSprite.SortOrder = 0;

                    // Spin is skipped when the reduced-motion preference is set.
                    if (!AccessibilitySettings.Instance.PrefersReducedMotion)
                    {
                        collectibleSprite.Spin();
                    }

                    // The target Y is minus the sprite height, which puts it fully above the top
                    // edge. The completion callback hides the sprite and stops the spin.
                    collectibleSprite.TranslateTo(
                        new Vector2(
                            collectibleSprite.Position.X,
                            -collectibleSprite.Size.Height),
                        TimeSpan.FromMilliseconds(400),
                        TimeSpan.FromMilliseconds(400),
                        null,
                        () =>
                        {
                            collectibleSprite.IsVisible = false;
                            collectibleSprite.StopAnimation();
                        },
                        new BackEase(EasingMode.EaseIn));
                }
                else
                {
                    collectibleSprite.SortOrder = 0;

                    collectibleSprite.TranslateTo(
                        new Vector2(
                            collectibleSprite.Position.X,
                            -collectibleSprite.Size.Height),
                        TimeSpan.FromMilliseconds(1000),
                        TimeSpan.FromMilliseconds(400),
                        null,
                        () =>
                        {
                            collectibleSprite.IsVisible = false;
                        },
                        new BackEase(EasingMode.EaseInOut));
                }

                // Clear the card
                cardView.Position = Vector2.Zero;
                cardView.IsVisible = false;
                cardView.Scale = Vector2.One;
                cardView.IsSelected = false;
                cardView.Vibrate(false);

                // The theme is kept while the card model still carries a collectible id.
                if (cardView.Card.CollectibleId == CollectibleId.None)
                {
                    cardView.CollectibleTheme = null;
                }

                // Unlocking runs only for themes not already unlocked.
                if (!collectibleTheme.IsUnlocked)
                {
                    UnlockCollectible(collectibleTheme);
                }
            });
        }

        void PlayShatterSound()
        {
            SoundService.Instance.Play(Theme.ShatterSound);
        }
    }
}
