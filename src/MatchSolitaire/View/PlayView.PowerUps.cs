/*
 * Handles the play screen's undo, redo, hint and item buttons (Sink, Shuffle, Wild, Collect),
 * keeping the board, the button bar and the player's item and coin counts in step. Most item
 * power-ups work in two steps: a Begin method sets _activePowerUp, disables some cards and marks
 * its button; later OnPowerUpTargetSelected calls the matching End method, which builds a CardMove
 * and sends it to _game.Move. The item is charged only when that move succeeds and the power-up is
 * not free. Undo and redo keep inventory in step by refunding or recharging items for
 * ReorderStack, MakeWild and CollectCards moves. While _activePowerUp is not None, pressing a
 * power-up or the redo button cancels the armed power-up through ResetPowerUpButtons.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.PlatformServices;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MatchSolitaire.Analytics;
namespace MatchSolitaire.View
{
    public sealed partial class PlayView : Control
    {
        #region Event Handlers

        /// <summary>
        /// buttonId 1 means the alternate undo button; any other value means the main one. Like the
        /// other handlers here, it does nothing while a touch is in progress.
        /// </summary>
        private void UndoButton_Pressed(int buttonId)
        {
            if (_selectionInfo.IsTouchInProgress)
                return;

            // Selection, highlighter and movable-card state are cleared before the undo so none of
            // them points at cards whose position the undo changes.
            ClearSelection(true);

            _highlighterCardView = null;
            UpdateHighlighter();
            ResetMovableCards();

            // Besides undoing, this refunds the item when the undone move came from a power-up.
            UndoMoveAndRestorePowerup();

            SoundService.Instance.Play(Theme.CardDropSound);

            UpdateTutorialState();
            // The goal counter is re-read from the model because undoing a match makes more
            // matches remaining.
            _goalView.ResetGoalCount(_game.MatchesRemainingCount);

            // The pressed button is shown and the other fades out. The choice is written to
            // Settings.UndoButton (1 = alternate, 0 = main) only when it differs from the stored
            // value.
            RoundButton activeButton;
            RoundButton inactiveButton;
            if (buttonId == 1)
            {
                activeButton = _undoAltButton;
                inactiveButton = _undoButton;

                if (Settings.Instance.UndoButton != 1)
                    Settings.Instance.UndoButton = 1;
            }
            else
            {
                activeButton = _undoButton;
                inactiveButton = _undoAltButton;

                if (Settings.Instance.UndoButton != 0)
                    Settings.Instance.UndoButton = 0;
            }

            // Running fades on both buttons are stopped first so a new fade does not run alongside
            // an unfinished one.
            activeButton.StopAnimation();
            inactiveButton.StopAnimation();

            if (activeButton.Opacity != 1)
            {
                // Fades in over 250 ms. The completion delegate sets the exact final opacity.
                activeButton.FadeTo(1, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, delegate
                {
                    activeButton.Opacity = 1.0f;
                }, new CubicEase(EasingMode.EaseOut), false);
            }

            if (inactiveButton.Opacity != 0)
            {
                // The unused button fades out slowly, over 3000 ms, twelve times the fade-in time.
                inactiveButton.FadeTo(0, TimeSpan.Zero, TimeSpan.FromMilliseconds(3000), null, delegate
                {
                    inactiveButton.Opacity = 0.0f;
                }, new CubicEase(EasingMode.None), false);
            }

            // An undo makes a redo possible, so the redo control may need to expand.
            UpdateRedoButtonState();
            ClearHints(_clearHintCondition);

            UpdateMovableCards(false);
            UpdateHighlighter();
        }

        /// <summary>
        /// _powerUp1Button also serves as the redo control. It is expanded while _game.CanRedo is
        /// true and collapsed otherwise. The IsExpanded checks avoid restarting an expand or
        /// collapse that is already in that state.
        /// </summary>
        private void UpdateRedoButtonState()
        {
            if (_game.CanRedo)
            {
                if (_powerUp1Button.IsExpanded == false)
                {
                    _powerUp1Button.Expand();
                }
            }
            else
            {
                if (_powerUp1Button.IsExpanded)
                {
                    _powerUp1Button.Collapse();
                }
            }
        }

        /// <summary>
        /// If a power-up is armed, the press cancels it and does not redo. Otherwise it redoes a
        /// single move. The sound plays only on the redo path.
        /// </summary>
        private void RedoButton_Pressed()
        {
            if (_selectionInfo.IsTouchInProgress)
                return;

            if (_activePowerUp != PowerUp.None)
            {
                ResetPowerUpButtons();
                UpdateMovableCards(false);
                UpdateHighlighter();
            }
            else
            {
                SoundService.Instance.Play(Theme.CardDropSound);

                RedoPowerUp();
            }
        }

        /// <summary>
        /// Unlike the short press, the sound plays on both paths. RedoPowerUp returns false once
        /// PeekRedo finds no move, so the empty loop replays every pending move in order. Each
        /// replayed power-up move charges its item again.
        /// </summary>
        private void RedoButton_LongPressed()
        {
            if (_selectionInfo.IsTouchInProgress)
                return;

            SoundService.Instance.Play(Theme.CardDropSound);

            if (_activePowerUp != PowerUp.None)
            {
                ResetPowerUpButtons();
                UpdateMovableCards(false);
                UpdateHighlighter();
            }
            else
            {
                while (RedoPowerUp()) { }
            }
        }

        /// <summary>
        /// Undo keeps the current hint-clearing rule, while every other power-up clears any hint.
        /// Selection, highlighter and disabled-card flags are reset before anything else so an
        /// earlier power-up leaves no restrictions behind.
        /// </summary>
        private void PowerUpButton_Pressed(PowerUp powerUp)
        {
            if (_selectionInfo.IsTouchInProgress)
                return;

            SoundService.Instance.Play(Theme.CardDropSound);

            if (powerUp == PowerUp.Undo)
            {
                ClearHints(_clearHintCondition);
            }
            else
            {
                ClearHints(ClearHintCondition.Any);
            }

            ClearSelection(true);

            _highlighterCardView = null;
            UpdateHighlighter();

            _disableFreeCells = false;
            _disableCoveredCards = false;
            UpdateDisabledCards();

            // Stops the button animations before the press is handled. ResetPowerUpButtons stops
            // them again when it cancels an armed power-up.
            _powerUp1Button.StopAnimation();
            _powerUp2Button.StopAnimation();
            _powerUp3Button.StopAnimation();
            _powerUp4Button.StopAnimation();

            // A press while a power-up is armed always cancels it, whichever button is pressed, so
            // the buttons act as a toggle.
            if (_activePowerUp != PowerUp.None)
            {
                ResetPowerUpButtons();
                UpdateMovableCards(false);
                UpdateHighlighter();
            }
            else
            {
                if (powerUp == PowerUp.Undo)
                {
                    UndoPowerUp();
                }
                else if (powerUp == PowerUp.Sink)
                {
                    // Short-circuit order: a power-up free on this level comes first, then an
                    // owned item, and a coin purchase is tried only when both fail. Begin runs
                    // only if one of the three succeeds.
                    if (IsPowerUpFree(PowerUp.Sink) ||
                        Journey.Main.CanUseItem(PowerUp.Sink, false) ||
                        PowerUpPurchase(PowerUp.Sink))
                    {
                        SinkPowerUpBegin();
                    }
                }
                else if (powerUp == PowerUp.Shuffle)
                {
                    if (IsPowerUpFree(PowerUp.Shuffle) ||
                        Journey.Main.CanUseItem(PowerUp.Shuffle, false) ||
                        PowerUpPurchase(PowerUp.Shuffle))
                    {
                        ShufflePowerUpBegin();
                    }
                }
                else if (powerUp == PowerUp.Wild)
                {
                    if (IsPowerUpFree(PowerUp.Wild) ||
                        Journey.Main.CanUseItem(PowerUp.Wild, false) ||
                        PowerUpPurchase(PowerUp.Wild))
                    {
                        WildPowerUpBegin();
                    }
                }
                else if (powerUp == PowerUp.Collect)
                {
                    if (IsPowerUpFree(PowerUp.Collect) ||
                        Journey.Main.CanUseItem(PowerUp.Collect, false) ||
                        PowerUpPurchase(PowerUp.Collect))
                    {
                        CollectPowerUpBegin();
                    }
                }
                else if (powerUp == PowerUp.Hint)
                {
                    // Hint toggles. When highlighting is on, the press turns it off. Otherwise the
                    // hint is free when HintLevel > 0 or the journey level index is 20 or lower.
                    // Index 20 is free and index 21 needs an item or a purchase. With no journey
                    // level, only HintLevel makes it free.
                    if (_hintHighlightingEnabled)
                    {
                        HintPowerDown();
                    }
                    else
                    {
                        if (_game.HintLevel > 0 || (_journeyLevel != null  && _journeyLevel.LevelIndex <= 20))
                        {
                            HintPowerUp();
                        }
                        else
                        {
                            if (Journey.Main.CanUseItem(PowerUp.Hint, false) || 
                                PowerUpPurchase(PowerUp.Hint))
                            {
                                HintPowerUp();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the Undo button reacts to a long press. The first long press never restarts the
        /// game: it shows the instructions and sets the flag. Later long presses log the restart to
        /// analytics and then restart.
        /// </summary>
        private void PowerUpButton_LongPressed(PowerUp powerUp)
        {
            if (_selectionInfo.IsTouchInProgress)
                return;

            SoundService.Instance.Play(Theme.CardDropSound);

            if (powerUp == PowerUp.Undo)
            {
                if (HintFlags.HasShownLongPressUndoHint)
                {
                    AnalyticsManager.Instance.RestartLevel(LevelName);
                    RestartGame();
                }
                else
                {
                    ShowInstructionsAsync(LocalizableString.Localize("TAP AND HOLD THE UNDO BUTTON TO RESTART THE GAME"), VoiceOverKey.None, null, null, LocalizableString.Localize("GOT IT"), false, ClearHintCondition.Any);
                    HintFlags.HasShownLongPressUndoHint.Value = true;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs once the player picks a target while a power-up is armed, and dispatches on
        /// _activePowerUp. Afterwards the bar, the disabled-card flags and the movable cards are
        /// reset whether or not the End method made a move, so each activation is used once. With
        /// PowerUp.None nothing is dispatched, but the reset still runs.
        /// </summary>
        private void OnPowerUpTargetSelected()
        {
            if (_activePowerUp == PowerUp.Sink)
            {
                SinkPowerUpEnd();
            }
            else if (_activePowerUp == PowerUp.Shuffle)
            {
                ShufflePowerUpEnd();
            }
            else if (_activePowerUp == PowerUp.Wild)
            {
                WildPowerUpEnd();
            }
            else if (_activePowerUp == PowerUp.Collect)
            {
                CollectPowerUpEnd();
            }

            ResetPowerUpButtons();
            _disableFreeCells = false;
            _disableCoveredCards = false;
            UpdateDisabledCards();

            ResetMovableCards();
            UpdateMovableCards(false);
            UpdateHighlighter();
        }

        /// <summary>
        /// Puts the power-up bar back to idle. Counts and prices are re-read from Journey.Main, and
        /// visibility comes from IsPowerUpEnabled. The four power-up buttons and the help button
        /// are undimmed and made inactive, and the gleam overlay and notification are hidden. The
        /// hint button gets only its count and price refreshed here.
        /// </summary>
        private void ResetPowerUpButtons()
        {
            _powerUp1Button.StopAnimation();
            _powerUp2Button.StopAnimation();
            _powerUp3Button.StopAnimation();
            _powerUp4Button.StopAnimation();
            _helpButton.StopAnimation();

            _powerUp1Button.Count = Journey.Main.GetItemCount(PowerUp.Undo);
            _powerUp1Button.Price = PowerUp.Undo.CostPerUnit;

            _powerUp2Button.Count = Journey.Main.GetItemCount(PowerUp.Sink);
            _powerUp2Button.Price = PowerUp.Sink.CostPerUnit;

            _powerUp3Button.Count = Journey.Main.GetItemCount(PowerUp.Wild);
            _powerUp3Button.Price = PowerUp.Wild.CostPerUnit;

            _powerUp4Button.Count = Journey.Main.GetItemCount(PowerUp.Collect);
            _powerUp4Button.Price = PowerUp.Collect.CostPerUnit;

            _hintButton.Count = Journey.Main.GetItemCount(PowerUp.Hint);
            _hintButton.Price = PowerUp.Hint.CostPerUnit;

            // Clearing _activePowerUp here is what makes the next button press start a power-up
            // instead of cancelling one.
            _activePowerUp = PowerUp.None;
            _activePowerUpButton = null;

            _powerUp1Button.Visible = IsPowerUpEnabled(PowerUp.Undo);
            _powerUp2Button.Visible = IsPowerUpEnabled(PowerUp.Sink);
            _powerUp3Button.Visible = IsPowerUpEnabled(PowerUp.Wild);
            _powerUp4Button.Visible = IsPowerUpEnabled(PowerUp.Collect);

            _powerUp1Button.IsDimmed = false;
            _powerUp1Button.IsActive = false;

            _powerUp2Button.IsDimmed = false;
            _powerUp2Button.IsActive = false;

            _powerUp3Button.IsDimmed = false;
            _powerUp3Button.IsActive = false;

            _powerUp4Button.IsDimmed = false;
            _powerUp4Button.IsActive = false;
            
            _helpButton.IsDimmed = false;
            _helpButton.IsActive = false;

            _gleamOverlaySpriteBatch.Enabled = false;
            _gleamOverlaySpriteBatch.Visible = false;

            _notificationMessage.Hide();
        }

        /// <summary>
        /// Maps a power-up to its button (Undo→1, Sink→2, Wild→3, Collect→4, Hint→hint button),
        /// refreshes count and price, then pulses the button. Any other value, such as Shuffle,
        /// matches no branch, so nothing is updated or animated.
        /// </summary>
        private void UpdatePowerUpButtonCount(PowerUp powerUp)
        {
            PowerUpButton button = null;
            if (powerUp == PowerUp.Undo)
            {
                button = _powerUp1Button;
                button.Count = Journey.Main.GetItemCount(PowerUp.Undo);
                button.Price = PowerUp.Undo.CostPerUnit;
            }
            else if (powerUp == PowerUp.Sink)
            {
                button = _powerUp2Button;
                button.Count = Journey.Main.GetItemCount(PowerUp.Sink);
                button.Price = PowerUp.Sink.CostPerUnit;
            }
            else if (powerUp == PowerUp.Wild)
            {
                button = _powerUp3Button;
                button.Count = Journey.Main.GetItemCount(PowerUp.Wild);
                button.Price = PowerUp.Wild.CostPerUnit;
            }
            else if (powerUp == PowerUp.Collect)
            {
                button = _powerUp4Button;
                button.Count = Journey.Main.GetItemCount(PowerUp.Collect);
                button.Price = PowerUp.Collect.CostPerUnit;
            }
            else if (powerUp == PowerUp.Hint)
            {
                button = _hintButton;
                button.Count = Journey.Main.GetItemCount(PowerUp.Hint);
                button.Price = PowerUp.Hint.CostPerUnit;
            }

            if (button != null)
            {
                // Scales from 1.0 to 1.1 over 150 ms, then back over another 150 ms. The last
                // delegate sets Scale to exactly one.
                button.ScaleFrom(Vector2.One, new Vector2(1.1f), TimeSpan.Zero, TimeSpan.FromMilliseconds(150), null, delegate
                    {
                        button.ScaleFrom(new Vector2(1.1f), Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(150), null, delegate
                        {
                            button.Scale = Vector2.One;
                        });
                    });
            }
        }

        /// <summary>
        /// With flash = true the five buttons flash 100 ms apart: hint at 0 ms, then buttons 1 to 4
        /// at 100, 200, 300 and 400 ms. With false, their animations stop instead.
        /// </summary>
        private void FlashPowerUpButtons(bool flash)
        {
            if (flash)
            {
                TimeSpan delay = TimeSpan.Zero;
                TimeSpan delayInterval = TimeSpan.FromMilliseconds(100);
                _hintButton.Flash(delay);
                delay += delayInterval;
                _powerUp1Button.Flash(delay);
                delay += delayInterval;
                _powerUp2Button.Flash(delay);
                delay += delayInterval;
                _powerUp3Button.Flash(delay);
                delay += delayInterval;
                _powerUp4Button.Flash(delay);
            }
            else
            {
                _hintButton.StopAnimation();
                _powerUp1Button.StopAnimation();
                _powerUp2Button.StopAnimation();
                _powerUp3Button.StopAnimation();
                _powerUp4Button.StopAnimation();
            }
        }

        /// <summary>
        /// Returns true only when the coin count covers powerUp.Cost. It then buys the item, logs
        /// both the coin spend and the powerUp.Units earned, and pulses the button. The caller
        /// still has to use the item.
        /// </summary>
        private bool PowerUpPurchase(PowerUp powerUp)
        {
            if (powerUp.Cost > Journey.Main.CoinCount)
            {
                UpdateMovableCards(false);

                // The message shows the shortfall. For example, a cost of 50 with 30 coins gives
                // 20, which picks the plural text. The method returns false at once and does not
                // wait for the dialog. The continuation opens the store only if the player picks
                // the Ok button.
                ShowInstructionsAsync(LocalizableString.FormatPlural("YOU NEED {0} MORE COIN TO PURCHASE THIS ITEM!", "YOU NEED {0} MORE COINS TO PURCHASE THIS ITEM!", powerUp.Cost - Journey.Main.CoinCount), VoiceOverKey.None, null, true, LocalizableString.Localize("GET COINS")).ContinueWith(delegate(Task<InstructionsView.ButtonId> task)
                {
                    if (task.Result == InstructionsView.ButtonId.Ok)
                    {
                        Scene.Navigation.NavigateTo(SceneManager.StoreScene, null);
                    }
                });

                return false;
            }
            else
            {
                Journey.Main.PurchaseItem(powerUp);
                AnalyticsManager.Instance.SpendVirtualCurrency(VirtualCurrencyName.Coins, powerUp.Cost, powerUp);
                AnalyticsManager.Instance.EarnPowerUp(powerUp, powerUp.Units, SourceCategory.VirtualPurchase, VirtualCurrencyName.Coins);
                UpdatePowerUpButtonCount(powerUp);
                return true;
            }
        }

        /// <summary>
        /// Records the active button and starts the gleam overlay over it at two-thirds of its
        /// size, using integer division (90×90 gives 60×60). Each sparkle is placed by
        /// InitializeGleam.
        /// </summary>
        private void ActivatePowerUpButton(PowerUpButton powerupButton)
        {
            _activePowerUpButton = powerupButton;

            _gleamOverlaySpriteBatch.Position = powerupButton.Position;
            _gleamOverlaySpriteBatch.Size = new Size(powerupButton.Size.Width * 2 / 3, powerupButton.Size.Height * 2 / 3);
            _gleamOverlaySpriteBatch.Enabled = true;
            _gleamOverlaySpriteBatch.Visible = true;
            foreach (GleamSprite gleam in _gleamOverlaySpriteBatch)
            {
                gleam.StartSparkle(InitializeGleam);
            }

            // The hint button is not in this list, so arming a power-up leaves it undimmed.
            PowerUpButton[] buttons = new PowerUpButton[] { _powerUp1Button, _powerUp2Button, _powerUp3Button, _powerUp4Button, _helpButton };

            foreach (PowerUpButton button in buttons)
            {
                if (button == powerupButton)
                {
                    button.IsActive = true;
                    button.IsDimmed = false;
                }
                else
                {
                    button.IsDimmed = true;
                    button.IsActive = false;
                }
            }
        }

        /// <summary>
        /// Places a sparkle at a random point within the overlay's bounds, with a random uniform
        /// scale built from the range 1 to 2.
        /// </summary>
        private void InitializeGleam(GleamSprite gleam)
        {
            Rectangle bounds = _gleamOverlaySpriteBatch.Bounds;
            gleam.Position = new Vector2(_fastRandom.Next(0, bounds.Width), _fastRandom.Next(0, bounds.Height));
            gleam.Scale = new Vector2(_fastRandom.NextSingle(1, 2));
        }

        /// <summary>
        /// Undo from the power-up bar. The caller has already cleared selection and highlighter,
        /// and unlike the undo buttons there is no fade swap or settings write.
        /// </summary>
        private void UndoPowerUp()
        {
            UndoMoveAndRestorePowerup();
            ClearHints(_clearHintCondition);

            UpdateTutorialState();
            _goalView.ResetGoalCount(_game.MatchesRemainingCount);

            UpdateMovableCards(false);
            UpdateHighlighter();

            UpdateRedoButtonState();
        }

        /// <summary>
        /// _game.Undo returns the undone move, or null when there is nothing to undo. For
        /// ReorderStack, MakeWild and CollectCards moves, the Sink, Wild or Collect item is
        /// returned unless that power-up is free. The button count is refreshed either way.
        /// </summary>
        private void UndoMoveAndRestorePowerup()
        {
            CardMove undoneMove = _game.Undo();
            if (undoneMove != null)
            {
                if (undoneMove.MoveType == CardMoveType.ReorderStack)
                {
                    if (!IsPowerUpFree(PowerUp.Sink))
                        Journey.Main.UndoUseItem(PowerUp.Sink);
                    UpdatePowerUpButtonCount(PowerUp.Sink);
                }
                else if (undoneMove.MoveType == CardMoveType.MakeWild)
                {
                    if (!IsPowerUpFree(PowerUp.Wild))
                        Journey.Main.UndoUseItem(PowerUp.Wild);
                    UpdatePowerUpButtonCount(PowerUp.Wild);
                }
                else if (undoneMove.MoveType == CardMoveType.CollectCards)
                {
                    if (!IsPowerUpFree(PowerUp.Collect))
                        Journey.Main.UndoUseItem(PowerUp.Collect);
                    UpdatePowerUpButtonCount(PowerUp.Collect);
                }
            }
        }

        /// <summary>
        /// Returns false when there is nothing to redo, which ends the long-press loop. The move is
        /// peeked before _game.Redo so matches and stock cards are read while the stacks are still
        /// in their pre-redo state.
        /// </summary>
        private bool RedoPowerUp()
        {
            CardMove move = _game.PeekRedo();
            if (move == null)
            {
                return false;
            }

            ClearSelection(true);
            UpdateHighlighter();

            List<CardView> matches = GetMatches(move);

            if (move.MoveType == CardMoveType.Deal)
            {
                // Spreads the deal animation starts over 50 ms. With 5 cards the delay is 10 ms
                // each, so the cards start at 0, 10, 20, 30 and 40 ms, beginning with the top
                // stock card (i = 0).
                double delayMs = 50.0 / move.CardCount;
                for (int i = 0; i < move.CardCount; i++)
                {
                    _stockStackView.Stack.GetAt(_stockStackView.Stack.Count - i - 1).View.StartDeal(true, TimeSpan.FromMilliseconds(delayMs * i), TimeSpan.FromMilliseconds(100));
                }
                // OnDealComplete is called right after the animations are scheduled and before
                // _game.Redo applies the deal.
                OnDealComplete();
            }

            _game.Redo();

            // Charges the item again unless the power-up is free, the reverse of the refund in
            // UndoMoveAndRestorePowerup.
            if (move.MoveType == CardMoveType.ReorderStack)
            {
                if (!IsPowerUpFree(PowerUp.Sink))
                    Journey.Main.UseItem(PowerUp.Sink);
                UpdatePowerUpButtonCount(PowerUp.Sink);
            }
            else if (move.MoveType == CardMoveType.MakeWild)
            {
                if (!IsPowerUpFree(PowerUp.Wild))
                    Journey.Main.UseItem(PowerUp.Wild);
                UpdatePowerUpButtonCount(PowerUp.Wild);
            }
            else if (move.MoveType == CardMoveType.CollectCards)
            {
                if (!IsPowerUpFree(PowerUp.Collect))
                    Journey.Main.UseItem(PowerUp.Collect);
                UpdatePowerUpButtonCount(PowerUp.Collect);
            }

            // Uses the matches gathered before the redo. Game completion is checked only after the
            // tutorial, movable-card and highlighter updates.
            AnimateMatches(matches);

            ClearHints(_clearHintCondition);

            UpdateTutorialState();

            UpdateMovableCards(false);
            UpdateHighlighter();

            if (_game.IsComplete)
            {
                OnGameOver();
            }

            return true;
        }

        /// <summary>
        /// Arms Sink: shows the prompt and disables both covered cards and free cells. The move
        /// itself is made in SinkPowerUpEnd once a target is picked.
        /// </summary>
        private void SinkPowerUpBegin()
        {
            _notificationMessage.Show(LocalizableString.Localize("TAP A HIGHLIGHTED CARD TO PUSH IT TO THE BACK!"), Theme.SinkPowerUpButtonTexture);

            ResetMovableCards();

            _disableCoveredCards = true;
            _disableFreeCells = true;
            UpdateDisabledCards();

            _activePowerUp = PowerUp.Sink;
            ActivatePowerUpButton(_powerUp2Button);
        }

        /// <summary>
        /// Acts only when the selection is the top card of a Playing stack with at least two cards.
        /// For Count 4, newIndices is [3, 0, 1, 2]: Count − 1 first, then 0 through Count − 2. The
        /// item is charged and the one-time hint shown only if _game.Move accepts the move.
        /// </summary>
        private void SinkPowerUpEnd()
        {
            if (_selectionInfo != null && _selectionInfo.StackView != null)
            {
                if (_selectionInfo.IsTopCard)
                {
                    CardStack stack = _selectionInfo.StackView.Stack;
                    if (stack.StackType == CardStackType.Playing && stack.Count > 1)
                    {
                        List<int> newIndices = new List<int>(stack.Count);
                        newIndices.Add(stack.Count - 1);
                        for (int i = 1; i < stack.Count; i++)
                        {
                            newIndices.Add(i - 1);
                        }

                        CardMove move = CardMove.ReorderStack(stack, newIndices);
                        if (_game.Move(move))
                        {
                            if (IsPowerUpFree(PowerUp.Sink) == false)
                            {
                                Journey.Main.UseItem(PowerUp.Sink);
                                AnalyticsManager.Instance.SpendPowerUp(PowerUp.Sink, LevelName);
                            }

                            if (HintFlags.HasShownSinkPowerUpHint == false)
                            {
                                HintFlags.HasShownSinkPowerUpHint.Value = true;
                                // The first-use hint appears 0.4 s after the move.
                                _gameTimer.DelaySeconds(0.4, () => ShowHint(LocalizableString.Localize("NICE!") + "\r\n" + LocalizableString.Localize("THE PUSH POWERUP PUSHES A CARD TO THE BACK OF THE STACK")));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arms Shuffle with a hint that must be cleared by hand, not a notification. Only free
        /// cells are disabled, and no button is marked active. ShufflePowerUpEnd clears this hint
        /// first.
        /// </summary>
        private void ShufflePowerUpBegin()
        {
            ShowHint(LocalizableString.Localize("TAP A STACK TO SHUFFLE IT"), minimumDuration : TimeSpan.Zero, clearHintCondition : ClearHintCondition.Manual);

            ResetMovableCards();

            _disableFreeCells = true;
            UpdateDisabledCards();

            _activePowerUp = PowerUp.Shuffle;
        }

        /// <summary>
        /// Any stack with at least two cards can be shuffled, not just Playing stacks, and
        /// whichever card was tapped does not matter.
        /// </summary>
        private void ShufflePowerUpEnd()
        {
            ClearHints(ClearHintCondition.Any);

            if (_selectionInfo != null && _selectionInfo.StackView != null)
            {
                CardStack stack = _selectionInfo.StackView.Stack;
                if (stack.Count > 1)
                {
                    List<int> indices = new List<int>(stack.Count);
                    for (int i = 0; i < stack.Count; i++)
                    {
                        indices.Add(i);
                    }

                    List<int> shuffledIndices = new List<int>(indices);
                    // Shuffles again until the last slot holds an index other than Count − 1. For
                    // Count 3, [2, 0, 1] is accepted and [1, 0, 2] is rejected. With two or more
                    // cards some arrangement passes, so the loop ends.
                    do
                    {
                        _random.Shuffle(shuffledIndices);
                    }
                    while (indices[indices.Count - 1] == shuffledIndices[indices.Count - 1]);

                    CardMove move = CardMove.ReorderStack(stack, shuffledIndices);
                    if (_game.Move(move))
                    {
                        if (IsPowerUpFree(PowerUp.Shuffle) == false)
                        {
                            Journey.Main.UseItem(PowerUp.Shuffle);
                            AnalyticsManager.Instance.SpendPowerUp(PowerUp.Shuffle, LevelName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arms Wild: only covered cards are disabled, and free cells stay selectable.
        /// </summary>
        private void WildPowerUpBegin()
        {
            _notificationMessage.Show(LocalizableString.Localize("TAP A HIGHLIGHTED CARD TO MAKE IT A WILD!"), Theme.WildPowerUpButtonTexture);

            ResetMovableCards();

            _disableCoveredCards = true;
            UpdateDisabledCards();

            _activePowerUp = PowerUp.Wild;
            ActivatePowerUpButton(_powerUp3Button);
        }

        /// <summary>
        /// Needs a selected card view that is a top card. Its stack is passed to MakeCardWild. The
        /// item is charged only if the move succeeds, and the first-use hint then shows at once,
        /// with no delay.
        /// </summary>
        private void WildPowerUpEnd()
        {
            if (_selectionInfo != null && _selectionInfo.CardView != null)
            {
                if (_selectionInfo.IsTopCard)
                {
                    CardMove move = CardMove.MakeCardWild(_selectionInfo.StackView.Stack);
                    if (_game.Move(move))
                    {
                        if (IsPowerUpFree(PowerUp.Wild) == false)
                        {
                            Journey.Main.UseItem(PowerUp.Wild);
                            AnalyticsManager.Instance.SpendPowerUp(PowerUp.Wild, LevelName);
                        }

                        if (HintFlags.HasShownWildPowerUpHint == false)
                        {
                            HintFlags.HasShownWildPowerUpHint.Value = true;
                            ShowHint(LocalizableString.Localize("A WILD CARD CAN STACK ON ANY OTHER CARD!") + "\r\n" + LocalizableString.Localize("TRY IT!"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arms Collect the same way as Wild: covered cards are disabled and button 4 is marked
        /// active.
        /// </summary>
        private void CollectPowerUpBegin()
        {
            _notificationMessage.Show(LocalizableString.Localize("TAP A HIGHLIGHTED CARD TO COLLECT THE MATCH!"), Theme.CollectPowerUpButtonTexture);

            ResetMovableCards();

            _disableCoveredCards = true;
            UpdateDisabledCards();

            _activePowerUp = PowerUp.Collect;
            ActivatePowerUpButton(_powerUp4Button);
        }

        #endregion
    }
}
