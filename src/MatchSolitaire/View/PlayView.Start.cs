/*
 * Starts, lays out, animates and clears a solitaire game on the play view. StartInternal resets
 * the buttons, tutorial and selection state, builds a card view for every board card and a stack
 * view for each stack, then calls ArrangeStacks before the deal animation. After the deal it hands
 * over to OnGameStarting and only then enables input. ArrangeStacks computes one card size from
 * the view width and positions stacks, free cells, move indicators and the stock from it. It then
 * re-places the finger, rounded box and arrow overlays, which therefore depend on the stack views
 * already existing. Update drives the shared game timer, particle trails of falling cards and the
 * long-press check; Clear undoes the setup and leaves no game loaded.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Game;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Xna = Microsoft.Xna.Framework;

#endregion Using directives

namespace MatchSolitaire.View
{
    public sealed partial class PlayView : Control
    {
        /// <summary>
        /// Fire-and-forget start: the game is shown and dealt across several awaits, and input
        /// stays off until the end, when Enabled is set. Both game and levelTheme must be non-null.
        /// </summary>
        async void StartInternal(CardGame game, CollectibleTheme levelTheme, IEnumerable<PowerUp> powerUps)
        {
            if (game == null)
                throw new ArgumentNullException(nameof(game));

            if (levelTheme == null)
                throw new ArgumentNullException(nameof(levelTheme));

            // Clear game over items
            _gameOverView.StopAnimation();
            _cardFallView.StopAnimation();

            // Tutorial flags are reset before the branch below reads _isInTutorial and before
            // UpdateTutorialState recomputes them after the deal.
            ResetTutorialState();

            // Set only after the clearing: a game over still awaiting the card fall resumes in it and ends on its own game
            _isStarting = true;
            _game = game;

            _undoButton.Visible = false;
            _undoAltButton.Visible = false;
            _enabledPowerUps = new List<PowerUp>();

            // In the tutorial's first levels (furthest level index 3 or less) the passed power-ups
            // are ignored, so _enabledPowerUps stays empty.
            if (_isInTutorial && Journey.Main.FurthestLevelIndex <= 3)
            {
                _menuButton.Visible = true;
            }
            else
            {
                _menuButton.Visible = true;

                if (powerUps != null)
                    _enabledPowerUps.AddRange(powerUps);
            }

            ResetPowerUpButtons();

            // The hint button is expanded only when the game allows at least one hint level;
            // otherwise it is collapsed.
            if (_game.HintLevel > 0)
            {
                _hintButton.Expand(isVisible: true);
            }
            else
            {
                _hintButton.Collapse();
            }

            ArrangeTopBar();

            _goalView.Visible = true;

            // Post Ad
            _seedBackground.Visible = true;
            _seedView.Visible = true;

            ClearSelection(immediateReset: true);

            _highlighterCardView = null;

            // The seed status is only computed for free play; journey games keep NotInitialized.
            SetSeedView(detailed: false);

            // Determine seed status
            if (_isFreePlay)
                _seedStatus = SeedGenerator.Instance.GetSeedStatus(_game.Parameters, _game.Seed);
            else
                _seedStatus = SeedStatus.NotInitialized;

            var isJackpot = _journeyLevel != null && _journeyLevel.IsJackpot;
            // A jackpot counts as won only on a fresh deal; a resumed jackpot game with moves
            // already made gets the normal intro and resume animation.
            var wonJackpot = isJackpot && !_game.HasMadeMoves;

            _levelTheme = levelTheme;

            // Intro music runs only outside the first journey levels: with no journey level, or a
            // level index above 3. The current music and any earlier intro fade out over 1.5 s,
            // and the new intro starts after 250 ms for a won jackpot or 500 ms otherwise.
            if (levelTheme != null && levelTheme.IntroSound != null)
            {
                // Stop the previous intro sound early
                if (_journeyLevel == null || _journeyLevel.LevelIndex > 3)
                {
                    MusicService.Instance.Stop(TimeSpan.FromSeconds(1.5));

                    if (_gameIntroSound != null)
                        _gameIntroSound.Stop(TimeSpan.FromSeconds(1.5));

                    _gameIntroSound = levelTheme.IntroSound;

                    if (wonJackpot)
                    {
                        // Delayed through _gameTimer, which Update advances each frame, so the
                        // sound follows the view's own clock.
                        _gameTimer.DelayMilliseconds(250, () => SoundPlayerQueue.Default.Play(Theme.JackpotIntroSound));
                    }
                    else
                    {
                        _gameTimer.DelayMilliseconds(500, () => SoundPlayerQueue.Default.Play(levelTheme.IntroSound));
                    }
                }
            }

            // The jackpot background takes precedence over the theme's own background.
            if (isJackpot)
            {
                PlayScene.ChangeBackground("Backgrounds/background_jackpot.png");
            }
            else if (levelTheme != null && levelTheme.BackgroundResourceId != null)
            {
                PlayScene.ChangeBackground(levelTheme.BackgroundResourceId);
            }

            PercentComplete = GetPercentComplete();

            // Per-game interaction flags start cleared; tutorial logic after the deal may set them
            // again.
            _disableDrag = false;
            _disableLongPress = false;
            _disableFreeCells = false;
            _enabledCardIndex = null;
            _enabledCardValue = null;
            _disableCoveredCards = false;
            _tapOnStackIndex = null;
            _dragFromStackIndex = null;
            _dragToStackIndex = null;
            _hasDisabledCards = false;
            _isShowingHint = false;
            _isShowingHelp = false;
            _didShowStuckHint = false;
            _stuckCount = 0;

            var cardBoard = game.Board;

            _layoutSpriteBatch.Clear();
            _cardSpriteBatch.Clear();

            // Suit marks are drawn only when the game uses more than one suit.
            bool showCardSuit = game.SuitCount > 1;

            foreach (var card in cardBoard.AllCards)
            {
                card.View = new CardView(card) { ShowSuit = showCardSuit };

                _cardSpriteBatch.Add(card.View);
            }

            _stockStackView = new CardStackView(cardBoard.StockStack);
            _stockStackView.IsVisible = game.HasStock;

            _layoutSpriteBatch.Add(_stockStackView);

            // Completed cards stay hidden; ArrangeStacks also hides the completed stack view
            // itself.
            _completedStackView = new CardStackView(cardBoard.CompletedStack);

            // Ensure that the views are hidden
            foreach (var cardView in _completedStackView.CardViews)
            {
                cardView.IsVisible = false;
            }

            _layoutSpriteBatch.Add(_completedStackView);

            int stackCount = 0;
            // Filled with the play stacks first and the free cells after them, so in
            // _activeStackViews an index below the play stack count is a play stack and the rest
            // are free cells; _tapOnStackIndex and the drag indices use this numbering.
            var stacks = new CardStackView[cardBoard.ActiveStacks.Length];

            int playStackCount = cardBoard.PlayingStacks.Length;
            var playStackViews = new CardStackView[playStackCount];

            for (int i = 0; i < playStackCount; i++)
            {
                var stackView = new CardStackView(cardBoard.PlayingStacks[i]);
                playStackViews[i] = stackView;
                stacks[stackCount++] = stackView;

                _layoutSpriteBatch.Add(stackView);
            }
            _playStackViews = playStackViews;

            // One move indicator per play stack, at the same index; ArrangeStacks relies on the
            // two arrays having equal length.
            var moveIndicatorViews = new TextureSprite[playStackCount];
            for (int i = 0; i < playStackCount; i++)
            {
                var moveIndicatorView = new TextureSprite(Theme.MoveIndicatorTexture)
                {
                    Origin = Origin.Center,
                    Color = Xna.Color.White,
                    IsVisible = false
                };
                moveIndicatorViews[i] = moveIndicatorView;

                _layoutSpriteBatch.Add(moveIndicatorView);
            }
            _moveIndicatorViews = moveIndicatorViews;

            int freeCells = cardBoard.FreeCells.Length;
            var freeCellViews = new CardStackView[freeCells];
            for (int i = 0; i < freeCells; i++)
            {
                var stackView = new CardStackView(cardBoard.FreeCells[i]);
                freeCellViews[i] = stackView;
                stacks[stackCount++] = stackView;

                _layoutSpriteBatch.Add(stackView);
            }
            _freeCellViews = freeCellViews;

            _activeStackViews = stacks;

            // Needs the stack views, move indicators and stock view built above, since it
            // positions and sizes all of them and every card view.
            ArrangeStacks();

            _goalView.GoalTexture = null;
            _goalView.MatchSize = game.MatchSize;
            _goalView.SuitCount = game.SuitCount;
            _goalView.SingleSuit = game.SingleSuit;
            // The goal counter starts at the matches still remaining, which is less than the full
            // count for a resumed game.
            _goalView.ResetGoalCount(game.MatchesRemainingCount);

            if (EnablePowerups)
                ResetPowerUpButtons();

            if (!AccessibilitySettings.Instance.PrefersReducedMotion)
            {
                foreach (var card in _game.Board.AllCards)
                {
                    // Power-up cards always spin, and coins spin only on jackpot levels; nothing
                    // spins when the user prefers reduced motion.
                    if (IsPowerUp(card.CollectibleId) || (isJackpot && card.CollectibleId == CollectibleId.Coin))
                        card.View.SpinCollectible(TimeSpan.FromMilliseconds(800));
                }
            }

            _hintButton.Visible = false;
            // A game with moves drops cards in from above; a fresh deal spreads cards over 1500 ms
            // with at most 30 ms per card, or over 2400 ms with at most 250 ms per card for a won
            // jackpot.
            if (_game.HasMadeMoves)
            {
                await AnimateResumeDeal();
            }
            else if (wonJackpot)
            {
                await AnimateStartingDeal(2400, 250);
            }
            else
            {
                await AnimateStartingDeal(1500, 30);
            }

            UpdateTutorialState();

            // Disable free cells after dealing
            if (_disableFreeCells)
            {
                foreach (var stackView in _freeCellViews)
                    stackView.IsVisible = false;
            }

            await OnGameStarting();

            // Cleared only after the deal and OnGameStarting, so AnimateResumeDeal called later no
            // longer uses the 400 ms start delay.
            _isStarting = false;
            Enabled = true;

            // A loaded game that is already finished goes straight to game over once the start
            // completes.
            if (game.IsComplete)
                OnGameOver();
        }

        /// <summary>
        /// Tears down the current game: stops every animated overlay, empties both sprite batches,
        /// drops the game reference, hides all buttons and the goal and seed views, and fades
        /// queued sounds over 1.5 s.
        /// </summary>
        void Clear()
        {
            _cutSceneView.StopAnimation();
            _gameOverView.StopAnimation();
            _rewardView.StopAnimation();
            _cardFallView.StopAnimation();

            ClearSelection(immediateReset: true);
            ResetTutorialState();

            _highlighterCardView = null;

            _layoutSpriteBatch.Clear();
            _cardSpriteBatch.Clear();
            _game = null;
            PercentComplete = 0;

            _menuButton.Visible = false;
            _hintButton.Visible = false;
            _undoButton.Visible = false;
            _undoAltButton.Visible = false;
            _powerUp1Button.Visible = false;
            _powerUp2Button.Visible = false;
            _powerUp3Button.Visible = false;
            _powerUp4Button.Visible = false;
            _helpButton.Visible = false;
            _goalView.Visible = false;

            // Hide ad
            _seedBackground.Visible = false;
            _seedView.Visible = false;

            SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1.5));
        }

        /// <summary>
        /// Does nothing when no game is loaded.
        /// </summary>
        public void Save(string saveName)
        {
            if (_game != null)
                SaveManager.Instance.SaveGame(saveName, _game);
        }


        /// <summary>
        /// Replays the current game from its start: the move list is fetched first, then every move
        /// is undone until none remain, and the moves are played back at a speed chosen to fit
        /// about ten seconds. Returns at once when no moves were made.
        /// </summary>
        async Task ReplayGame()
        {
            int moveCount = _game.MoveCount;
            if (moveCount <= 0)
                return;

            double speedMultiplier = GetPlaybackSpeed(moveCount, TimeSpan.FromSeconds(10));

            // Taken before the undo loop, so it still holds the full history that the loop is
            // about to rewind.
            var moves = _game.GetMoves();

            Trace.Write(WellKnownTraceSource.Debug, $"ReplayGame: MoveCount: {moveCount}");
            int i = 0;
            foreach (var move in moves)
            {
                i++;
                Trace.Write(WellKnownTraceSource.Debug, $"Move({i}): {move}");
            }

            int undoCount = 0;
            while (_game.CanUndo)
            {
                _game.Undo();
                undoCount++;
            }

            await PlaybackMoves(moves, speedMultiplier);
        }

        /// <summary>
        /// Scales the per-move playback speed to the move count, capped at 0.40. For example, 10 s
        /// and 50 moves give 10 × 4.8 / 3.6 / 50 ≈ 0.267; 20 moves give about 0.667, which is
        /// capped to 0.40. A non-positive count returns 0.
        /// </summary>
        double GetPlaybackSpeed(int moveCount, TimeSpan maxDuration)
        {
            if (moveCount <= 0)
                return 0;

            // Aim for 40% of (1.2th total wait time) per move (rough estimate)
            double speedMultiplier = maxDuration.TotalSeconds * 4.8 / 3.6 / moveCount;

            if (speedMultiplier > 0.40)
                speedMultiplier = 0.40;

            return speedMultiplier;
        }

        /// <summary>
        /// Lays out the board in the area below a 60 px top bar and above a 75 px bottom strip.
        /// Columns share the width evenly, up to the layout's maximum column width. Cards are 1.25
        /// times as tall as wide.
        /// </summary>
        void ArrangeStacks()
        {
            var playBounds = new Xna.Rectangle(
                0,
                60,
                Size.Width,
                (Size.Height - 60 - 75));

            var playCenter = playBounds.Center.ToVector2();

            if (_completedStackView != null)
                _completedStackView.IsVisible = false; // Disable for now

            if (_playStackViews != null)
            {
                int stackCount = _playStackViews.Length;

                // Stack size and spacing
                int columnWidth = playBounds.Width / stackCount;
                int maximumWidth = LayoutMetrics.Current.MaximumColumnWidth;
                int spacing;
                if (columnWidth > maximumWidth)
                {
                    columnWidth = maximumWidth;
                    // When the column hits the maximum width the gap is a fixed 8 px instead of 8%
                    // of the column.
                    spacing = 8;
                }
                else
                {
                    spacing = (int)(columnWidth * 0.08);
                }

                var newStackViewSize = new Size(columnWidth - spacing, (columnWidth - spacing) * 100 / 80);
                int offsetX = newStackViewSize.Width + spacing;
                int lineWidth = (_playStackViews.Length * offsetX) - spacing;
                int startX = (int)(playCenter.X - lineWidth / 2);

                // FreeCells sit at the bottom
                if (_freeCellViews != null)
                {
                    for (int i = 0; i < _freeCellViews.Length; i++)
                    {
                        // Free cells use the same column positions as the play stacks, starting
                        // from the left, and sit flush with the bottom of the play area.
                        _freeCellViews[i].Position = new Xna.Vector2(startX + i * offsetX, playBounds.Bottom - newStackViewSize.Height);
                        _freeCellViews[i].Size = newStackViewSize;
                    }
                }

                // Put cards stacks near the middle
                for (int i = 0; i < _playStackViews.Length; i++)
                {
                    _playStackViews[i].Position = new Xna.Vector2(startX + i * offsetX, playBounds.Top);
                    // Play stacks fill the play area's height less one card height and 10 px,
                    // leaving room for the free cell row beneath them.
                    _playStackViews[i].Size = new Size(newStackViewSize.Width, playBounds.Height - newStackViewSize.Height - 10);
                    // Each move indicator is centered 5 px below its play stack.
                    _moveIndicatorViews[i].Position = new Xna.Vector2(_playStackViews[i].Position.X + _playStackViews[i].Size.Width / 2, _playStackViews[i].Position.Y + _playStackViews[i].Size.Height + 5f);
                    _moveIndicatorViews[i].Size = new Size(10);
                }

                // Push stock deal stack near the bottom
                _stockStackView.Size = new Size(Math.Min(200, Size.Width - 270), newStackViewSize.Height);
                _stockStackView.Position = new Xna.Vector2(playCenter.X - _stockStackView.Size.Width / 2, playBounds.Bottom + 10);

                _cardSpriteBatch.Snapshot();

                // Size cards
                foreach (var cardView in _cardSpriteBatch)
                {
                    // Every card gets the same size, which is also kept in _cardSize for the deal
                    // animation and the overlays.
                    cardView.Size = newStackViewSize;
                }
                _cardSize = newStackViewSize;

                ArrangeFingerPointer(newStackViewSize);

                // Move instructions cards to the upright bounds
                if (LayoutMetrics.Current.IsLandscape)
                {
                    _instructionsView.Position = new Xna.Vector2(Size.Width / 2, Size.Height / 4);
                }
                else
                {
                    _instructionsView.Position = new Xna.Vector2(Size.Width / 2, Size.Height / 3);
                }

                // The drag area starts where the bottom card of the first play stack begins and
                // runs down to the free cells. It is shortened by one card height and narrowed by
                // one card width, so it bounds a card's top-left corner.
                int dragBoundaryY = _playStackViews[0].Bounds.Bottom - _cardSize.Height;
                _dragBoundary = new Xna.Rectangle(startX, dragBoundaryY, lineWidth - _cardSize.Width, _freeCellViews[0].Bounds.Bottom - dragBoundaryY - _cardSize.Height);

                // The free cell hit area starts midway between the play stacks' bottom and the
                // free cells' top, and reaches 20 px below the free cells.
                int freeCellStartY = (_playStackViews[0].Bounds.Bottom + _freeCellViews[0].Bounds.Top) / 2;
                _freeCellBounds = new Xna.Rectangle(startX, freeCellStartY, lineWidth, (_freeCellViews[0].Bounds.Bottom - freeCellStartY) + 20);
            }

            ArrangeRoundedBox();
            ArrangeArrowPointer();
        }

        /// <summary>
        /// Deals the play stack cards face down from the stock position, bottom layer first across
        /// the stacks, with a stagger of requestedDurationMs divided by the card count, capped at
        /// maxCardDurationMs. For example, 1500 ms over 100 cards gives 15 ms each; over 40 cards
        /// it gives 37, capped to 30. It then waits out the total stagger.
        /// </summary>
        async Task AnimateStartingDeal(int requestedDurationMs, int maxCardDurationMs)
        {
            // Count session for scheduling
            int maxStackCount = 0;
            foreach (var stackView in _activeStackViews)
            {
                if (stackView.Stack.Count > maxStackCount)
                    maxStackCount = stackView.Stack.Count;
            }

            int estimatedDurationMs = 0;

            if (maxStackCount > 0)
            {
                var cardViews = new List<CardView>();
                // Layer i counts from each stack's top, so the highest i picks the bottom card of
                // the tallest stacks first. With counts 3 and 1, the order is stack 0 index 0,
                // stack 0 index 1, then stack 0 index 2 and stack 1 index 0.
                for (int i = maxStackCount; i > 0; i--)
                {
                    foreach (var stackView in _playStackViews)
                    {
                        if (i <= stackView.Stack.Count)
                        {
                            var card = stackView.Stack.GetAt(stackView.Stack.Count - i);
                            cardViews.Add(card.View);
                        }
                    }
                }

                // Init position
                foreach (var stackView in _activeStackViews)
                {
                    foreach (var cardView in stackView.CardViews)
                    {
                        // Cards of every active stack, including free cells, start from the center
                        // above the stock, though only play stack cards join the staggered deal.
                        cardView.Position = new Xna.Vector2(Size.Width / 2 - _cardSize.Width / 2, _stockStackView.Position.Y);
                    }
                }

                int deltaMs = requestedDurationMs / cardViews.Count;
                if (deltaMs > maxCardDurationMs)
                    deltaMs = maxCardDurationMs;

                estimatedDurationMs = deltaMs * cardViews.Count;

                int runningMs = 0;
                foreach (var cardView in cardViews)
                {
                    cardView.StartDeal(faceDown: true, animationDelay: TimeSpan.FromMilliseconds(runningMs), flipDuration: TimeSpan.Zero, ease: null);
                    runningMs += deltaMs;
                }
            }

            await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(estimatedDurationMs));
        }

        /// <summary>
        /// Drops the cards of every active stack face up from just above the window, easing out
        /// with a slight overshoot. While starting, the drops spread over 400 ms; otherwise every
        /// delay is zero and the wait returns at once.
        /// </summary>
        async Task AnimateResumeDeal()
        {
            var requestedDuration = _isStarting ? TimeSpan.FromMilliseconds(400) : TimeSpan.Zero;

            // Count
            int maxStackCount = 0;
            foreach (var stackView in _activeStackViews)
            {
                if (stackView.Stack.Count > maxStackCount)
                    maxStackCount = stackView.Stack.Count;
            }

            if (maxStackCount > 0)
            {
                var windowBounds = WindowBounds;
                double deltaMs = requestedDuration.TotalMilliseconds / maxStackCount;

                // Position
                foreach (var cardView in _activeStackViews)
                {
                    int i = 0;
                    foreach (var cardView2 in cardView.CardViews)
                    {
                        var delay = TimeSpan.Zero;
                        // In play stacks and free cells, lower cards wait longer: with 8 as the
                        // tallest stack, deltaMs is 50, so index 0 waits 400 ms and index 7 waits
                        // 50 ms. Other stacks drop without delay.
                        if (cardView.Stack.StackType == CardStackType.Playing || cardView.Stack.StackType == CardStackType.Freecell)
                            delay = TimeSpan.FromMilliseconds((maxStackCount - i) * deltaMs);

                        cardView2.StartDeal(faceDown: false, animationDelay: delay, flipDuration: TimeSpan.Zero, ease: new BackEase(EasingMode.EaseOut));
                        cardView2.Position = new Xna.Vector2(cardView.Position.X, windowBounds.Top - cardView2.Size.Height);
                        i++;
                    }
                }
            }

            await _gameTimer.DelayAsync(requestedDuration);
        }


        /// <summary>
        /// Places the tutorial finger for the current hint. A tap target puts it over the bottom
        /// right of that stack, half a card in from the right and a third of a card up from the
        /// bottom. A drag hint starts it over the source stack with an offset to the target stack.
        /// It also stores the offset to the source's last card slot and copies the source's top
        /// card so the finger can carry it. With neither hint set the finger is left where it was.
        /// </summary>
        void ArrangeFingerPointer(Size cardSize)
        {
            if (_tapOnStackIndex != null)
            {
                var stackView = _activeStackViews[_tapOnStackIndex.Value];

                _fingerSprite.Position = new Xna.Vector2(stackView.Bounds.Right - (cardSize.Width / 2), stackView.Bounds.Bottom - (cardSize.Height / 3));
            }
            else if (_dragFromStackIndex != null && _dragToStackIndex != null)
            {
                var fromStackView = _activeStackViews[_dragFromStackIndex.Value];
                var toStackView = _activeStackViews[_dragToStackIndex.Value];
                var topCardView = fromStackView.TopCardView;

                var cardPosition = new Xna.Vector2(fromStackView.Bounds.Left, fromStackView.Bounds.Bottom - cardSize.Height);

                var fromPosition = new Xna.Vector2(fromStackView.Bounds.Right - (cardSize.Width / 2), fromStackView.Bounds.Bottom - (cardSize.Height / 3));
                var toPosition = new Xna.Vector2(toStackView.Bounds.Right - (cardSize.Width / 2), toStackView.Bounds.Bottom - (cardSize.Height / 3));

                _fingerSprite.Position = fromPosition;
                _fingerSprite.DragToOffset = toPosition - fromPosition;
                _fingerSprite.CardOffset = cardPosition - fromPosition;

                if (topCardView != null)
                    _fingerSprite.CloneCardView(topCardView);
            }

        }

        /// <summary>
        /// Aims the tutorial arrow at a control's center moved by arrowOffset, with the arrow body
        /// placed pointOffset from that head. A null control hides the arrow, and any sprite target
        /// is dropped.
        /// </summary>
        void PointAtControl(Control control, Xna.Vector2 pointOffset = default, Xna.Vector2 arrowOffset = default)
        {
            _pointAtControl = control;
            _pointAtSprite = null;
            _pointAtTailOffset = pointOffset;
            _pointAtHeadOffset = arrowOffset;

            if (control == null)
            {
                StopArrowPointer();
            }
            else
            {
                ArrangeArrowPointer();

                _arrowSprite.IsVisible = true;
                _arrowSprite.StartPointAnimation();
            }
        }

        /// <summary>
        /// Same as PointAtControl but for a sprite, whose Position is treated as its top-left
        /// corner when finding its center. A null sprite hides the arrow.
        /// </summary>
        void PointAtSprite(Sprite sprite, Xna.Vector2 offset = default)
        {
            _pointAtControl = null;
            _pointAtSprite = sprite;
            _pointAtTailOffset = offset;
            _pointAtHeadOffset = Xna.Vector2.Zero;

            if (sprite == null)
            {
                StopArrowPointer();
            }
            else
            {
                ArrangeArrowPointer();

                _arrowSprite.IsVisible = true;
                _arrowSprite.StartPointAnimation();
            }
        }

        /// <summary>
        /// Recomputes the arrow from the stored target, so calls from ArrangeStacks keep it on
        /// target after a relayout. The control target takes precedence; with no target the arrow
        /// is not moved.
        /// </summary>
        void ArrangeArrowPointer()
        {
            if (_pointAtControl != null)
            {
                var headOffset = _pointAtControl.Bounds.Center.ToVector2() + _pointAtHeadOffset;
                _arrowSprite.Position = headOffset + _pointAtTailOffset;
                _arrowSprite.PointAt(headOffset);
            }
            else if (_pointAtSprite != null)
            {
                var headOffset = new Xna.Vector2(
                    _pointAtSprite.Position.X + (_pointAtSprite.Size.Width / 2),
                    _pointAtSprite.Position.Y + (_pointAtSprite.Size.Height / 2));
                _arrowSprite.Position = headOffset + _pointAtTailOffset;
                _arrowSprite.PointAt(headOffset);
            }
        }

        void StopArrowPointer()
        {
            _arrowSprite.StopAnimation();
            _arrowSprite.IsVisible = false;
        }

        /// <summary>
        /// Outlines the tutorial region named by _roundedBoxState with 10 px of padding on every
        /// side. The top edge is where the bottom card slot of the first stack begins, and the
        /// bottom-right is the last view's bounds; any other state hides the box.
        /// </summary>
        void ArrangeRoundedBox()
        {
            if (_roundedBoxState == RoundedBoxState.StacksTopRow)
            {
                var topLeft = new Xna.Vector2(_playStackViews[0].Position.X, _playStackViews[0].Bounds.Bottom - _cardSize.Height);
                var bottomRight = _playStackViews[_playStackViews.Length - 1].Bounds;
                _roundedBox.Position = topLeft - new Xna.Vector2(10);
                _roundedBox.Size = new Size((int)(bottomRight.Right - topLeft.X) + 20, (int)(bottomRight.Bottom - topLeft.Y) + 20);
                _roundedBox.Visible = true;
            }
            else if (_roundedBoxState == RoundedBoxState.FreeCells)
            {
                var topLeft = new Xna.Vector2(_freeCellViews[0].Position.X, _freeCellViews[0].Bounds.Bottom - _cardSize.Height);
                var bottomRight = _freeCellViews[_freeCellViews.Length - 1].Bounds;
                _roundedBox.Position = topLeft - new Xna.Vector2(10);
                _roundedBox.Size = new Size((int)(bottomRight.Right - topLeft.X) + 20, (int)(bottomRight.Bottom - topLeft.Y) + 20);
                _roundedBox.Visible = true;
            }
            else if (_roundedBoxState == RoundedBoxState.CollectionArea)
            {
                var topLeft = new Xna.Vector2(_playStackViews[0].Position.X, _playStackViews[0].Bounds.Bottom - _cardSize.Height);
                var bottomRight = _freeCellViews[_freeCellViews.Length - 1].Bounds;
                _roundedBox.Position = topLeft - new Xna.Vector2(10);
                _roundedBox.Size = new Size((int)(bottomRight.Right - topLeft.X) + 20, (int)(bottomRight.Bottom - topLeft.Y) + 20);
                _roundedBox.Visible = true;
            }
            else
            {
                _roundedBox.Visible = false;
            }
        }


        /// <summary>
        /// The game timer advances before the sprites so callbacks it fires this frame, such as
        /// delayed sounds, take effect within the same frame's update.
        /// </summary>
        public override void Update(Xna.GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);

            _layoutSpriteBatch.Update(gameTime);
            _cardFallView.Update(gameTime);

            foreach (var cardView in _cardSpriteBatch)
            {
                if (cardView.IsVisible && cardView.IsFalling)
                {
                    // Each visible falling card emits a sparkle and a star only on the frames
                    // where the random draw falls in the lower 0.4 of the int range. Each emission
                    // is jittered a few pixels around the card's drawn position.
                    if (_fastRandom.Next() <= int.MaxValue * 0.4)
                    {
                        _cardParticleEmitter.EmitSparkle(cardView.Position + cardView.Translation + new Xna.Vector2(_fastRandom.Next(-5, 5 + 1), _fastRandom.Next(-5, 5 + 1)), Xna.Color.White);
                        _cardParticleEmitter.EmitStar(cardView.Position + cardView.Translation + new Xna.Vector2(_fastRandom.Next(-5, 5 + 1), _fastRandom.Next(-5, 5 + 1)), Xna.Color.White);
                    }
                }
            }

            // Crumbs on powerups
            foreach (var collectibleSprite in _collectibleSprites)
            {
                if (!collectibleSprite.IsVisible || !collectibleSprite.IsFalling)
                    continue;

                // Falling collectibles shed a sparkle every frame, jittered within a quarter of
                // their size.
                var radius = new Size(collectibleSprite.Size.Width / 4, collectibleSprite.Size.Height / 4);

                _cardParticleEmitter.EmitSparkle(collectibleSprite.Position + collectibleSprite.Translation + new Xna.Vector2(_fastRandom.Next(-radius.Width, radius.Width), _fastRandom.Next(-radius.Height, radius.Height)), Xna.Color.White);
            }

            // A long press fires once per touch: only while the touch lasts and can still tap,
            // long press is enabled and the press time has passed. OnLongPress sets DidLongPress,
            // which stops it repeating.
            if (_selectionInfo != null && _selectionInfo.IsTouchInProgress && !_selectionInfo.DidLongPress && _selectionInfo.CanTap && !_disableLongPress && DateTime.UtcNow >= _selectionInfo.LongPressTimestamp)
                OnLongPress();
        }

        /// <summary>
        /// Clearing CanTap makes the touch's release no longer count as a tap. On a play stack's
        /// top card it highlights the sequence, starts a drag of that stack, locks the selection to
        /// it and shows the available moves. On a free cell it marks the movable cards, including
        /// free cells, and starts the move animation without delay. Other presses only set the two
        /// flags.
        /// </summary>
        void OnLongPress()
        {
            _selectionInfo.DidLongPress = true;
            _selectionInfo.CanTap = false;

            if (_selectionInfo.StackView.Stack.StackType == CardStackType.Playing && _selectionInfo.IsTopCard)
            {
                ClearSelection(immediateReset: true);
                _highlighterCardView = null;
                UpdateHighlighter();

                HighlightSequence(_selectionInfo.StackView);
                SelectStack(_selectionInfo.StackView, isDragging: true);
                _selectionInfo.LockedStack = _selectionInfo.StackView;
                ShowAvailableMoves();
            }
            else if (_selectionInfo.StackView.Stack.StackType == CardStackType.Freecell)
            {
                UpdateMovableCards(selectFreeCells: true);
                UpdateHighlighter();
                StartAvailableMovesAnimation(delay: default);
            }
        }

        public override void Draw(DrawContext context, Xna.GameTime gameTime)
        {
            // The card fall view draws after the layout batch, so falling cards appear above the
            // stacks.
            _layoutSpriteBatch.Draw(context, gameTime);
            _cardFallView.Draw(context, gameTime);
        }

        /// <summary>
        /// Claims every point, so all touches inside the view are handled here.
        /// </summary>
        public override bool HitTest(Xna.Vector2 point)
        {
            return true;
        }
    }
}
