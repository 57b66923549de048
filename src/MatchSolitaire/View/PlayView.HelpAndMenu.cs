using System;
using System.Collections.Generic;
using System.ComponentModel;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Serialization;
using MatchSolitaire.Analytics;
using MatchSolitaire.Client;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MatchSolitaire.View
{
    public sealed partial class PlayView : Control
    {
        #region Logic

        /// <summary>
        /// Collects every card matching the selected top card from all stacks except the completed
        /// one. The power-up is charged only if the move went through.
        /// </summary>
        private void CollectPowerUpEnd()
        {
            var selectionInfo = _selectionInfo;
            // Requires a selected card that is the top of its stack; anything else does nothing.
            if (selectionInfo is { CardView: not null, IsTopCard: true })
            {
                var baseCard = selectionInfo.CardView.Card;

                // cardStacks, drawnCount and cardViews stay index-aligned, one entry per matching
                // card, so a stack appears once for each match it holds.
                var cardStacks = new List<CardStack>();
                var drawnCount = new List<int>();

                var cardViews = new List<CardView>();

                foreach (var cardStack in _game.Board.AllStacks)
                {
                    if (cardStack.StackType != CardStackType.Completed)
                    {
                        // depth counts the non-matching cards seen before each match in the
                        // stack's order: for cards X, M, Y, M it records 1 then 2.
                        var depth = 0;

                        foreach (var card in cardStack.Cards)
                        {
                            if (_game.Matches(card, baseCard))
                            {
                                cardStacks.Add(cardStack);
                                drawnCount.Add(depth);

                                cardViews.Add(card.View);
                            }
                            else
                            {
                                depth++;
                            }
                        }
                    }
                }

                var cardMove = CardMove.CollectCards(cardStacks, drawnCount);

                // A rejected move changes nothing: no animation, charge or hint.
                if (_game.Move(cardMove, false))
                {
                    AnimateMatches(cardViews);

                    // Free power-ups are neither taken from the journey inventory nor reported as
                    // spent.
                    if (!IsPowerUpFree(PowerUp.Collect))
                    {
                        Journey.Main.UseItem(PowerUp.Collect);
                        AnalyticsManager.Instance.SpendPowerUp(PowerUp.Collect, LevelName);
                    }

                    if (!HintFlags.HasShownCollectPowerUpHint)
                    {
                        HintFlags.HasShownCollectPowerUpHint.Value = true;
                        // The tip waits half a second so the match animation starts first.
                        _gameTimer.DelaySeconds(0.5, () =>
                        {
                            ShowHint(LocalizableString.Localize("NICE!") + "\r\n" + LocalizableString.Localize("THE COLLECT POWERUP COLLECTS MATCHING CARDS FROM ANYWHERE. TRY IT IF YOU GET STUCK!"), ClearHintCondition.Any, minimumDuration: TimeSpan.FromSeconds(3));
                        });
                    }

                    // This is checked after charging, so a collect that finishes the game is still
                    // paid for.
                    if (_game.IsComplete)
                    {
                        OnGameOver();
                    }
                }
            }
        }

        /// <summary>
        /// The first press shows the help intro and waits for it. After that, each press toggles
        /// the available-moves animation, or points at the hint button when stuck.
        /// </summary>
        private async void HelpButton_Pressed(bool isLongPress)
        {
            if (!HintFlags.HasShownHelpButtonHint)
            {
                PointAtControl(_helpButton, pointOffset: new Vector2(0, -25));
                ClearHintAfter(ClearHintCondition.Any);

                await ShowInstructionsAsync(LocalizableString.Localize("THE HELP BUTTON SHOWS YOU AVAILABLE MOVES!"), VoiceOverKey.None, null, null, LocalizableString.Localize("GOT IT"), false, ClearHintCondition.Manual);
                ClearHints(ClearHintCondition.Any);

                HintFlags.HasShownHelpButtonHint.Value = true;

                if (_journeyLevel?.LevelIndex == 6)
                {
                    // show the extra life hint after the "help button" hint
                    _gameTimer.Delay(TimeSpan.FromSeconds(3.5), HintPowerUp);
                }
            }

            // A running animation is stopped, so a second press acts as a toggle.
            if (_availableMovesAnimation is { IsRunning: true })
            {
                StopAvailableMovesAnimation();
            }
            else if (_hasMovesAvailable)
            {
                StartAvailableMovesAnimation();
            }
            else if (_isShowingHelp)
            {
                // With no moves and help already showing, a press just clears it.
                ClearHints(ClearHintCondition.Any);
            }
            else if (_hintButton.Visible)
            {
                if (_hintButton.IsExpanded)
                {
                    PointAtControl(_hintButton, pointOffset: new Vector2(0, 35), arrowOffset: new Vector2(50, 0));

                    ShowHint(LocalizableString.Localize("USE A POWERUP OR UNDO.") + "\r\n" + LocalizableString.Localize("OR TRY THE AUTOPLAY BUTTON TO UNCOVER THE NEXT MATCH!"));
                }
                else
                {
                    PointAtControl(_hintButton, pointOffset: new Vector2(0, 50));

                    ShowHint(LocalizableString.Localize("USE A POWERUP OR UNDO.") + "\r\n" + LocalizableString.Localize("OR TRY THE HINT BUTTON!"));

                    HintFlags.HasShownHintAutoplayButtonHint.Value = false; // allow that hint to show
                }

                if (!HintFlags.HasShownStuckHelp)
                {
                    HintFlags.HasShownStuckHelp.Value = true;
                    HintFlags.HasShownRewindHint.Value = false; // allow this hint to show
                    HintFlags.HasShownRewindRedoHint.Value = false; // allow this hint to show
                }

                // This is set only in the stuck branch; the branch above reads it to clear the
                // help on the next press.
                _isShowingHelp = true;
            }

            // The notification toggles on each press.
            if (_notificationMessage.Visible)
            {
                _notificationMessage.Hide();
            }
            else if (!ReferenceEquals(_pointAtControl, _hintButton))
            {
                // don't show a notification if we might be pointing at the hint button... they could get confused as to what it means.
                _notificationMessage.Show();
                ClearHintAfter(ClearHintCondition.Any);
            }
        }

        /// <summary>
        /// Besides clearing hints, a tap cancels any active power-up and re-enables covered cards
        /// and free cells.
        /// </summary>
        private void Notification_Tapped()
        {
            // dismiss controls on tap
            ClearHints(_clearHintCondition);

            if (_activePowerUp is not null)
            {
                ResetPowerUpButtons();
                _disableFreeCells = false;
                _disableCoveredCards = false;
                UpdateDisabledCards();
                UpdateMovableCards(false);
                UpdateHighlighter();
            }
        }

        /// <summary>
        /// An active power-up is cancelled before the menu opens or closes.
        /// </summary>
        private void MenuButton_Pressed()
        {
            if (!ReferenceEquals(_activePowerUp, PowerUp.None))
            {
                ResetPowerUpButtons();
                _disableFreeCells = false;
                _disableCoveredCards = false;
                UpdateDisabledCards();
                UpdateMovableCards(false);
                UpdateHighlighter();
            }

            if (_gameMenu.Visible)
            {
                // currently showing the menu, so just hide it now
                _gameMenu.Hide();
                return;
            }

            // can skip the game at level types that support it (Quick Play, Daily Play, or Free Play)
            var isSkipEnabled =
                (_levelGenerator is { CanSkipGame: true }) ||
                (_gameSeries is { CanStartNewGame: true }) ||
                _isFreePlay;

            // In the tutorial the menu button leaves the game instead of opening the menu.
            if (_isInTutorial)
            {
                NavigateBack();
            }
            else
            {
                _gameMenu.IsSkipEnabled = isSkipEnabled;
                // Solve is offered only in developer mode.
                _gameMenu.IsSolveEnabled = Settings.Instance.IsDeveloperModeEnabled;

                _gameMenu.Show(_game, GetGameName());
            }
        }

        /// <summary>
        /// Turns hint highlighting on in journey levels. The hint item is charged once per game,
        /// the first time HintLevel is still 0.
        /// </summary>
        private async void HintPowerUp()
        {
            if (_journeyLevel is null)
                return;

            if (!_hintHighlightingEnabled)
            {
                if (_game.HintLevel == 0)
                {
                    // Levels up to 20 are not charged, yet the spend is still reported to
                    // analytics.
                    if (_journeyLevel.LevelIndex > 20)
                    {
                        // the hint power up is charged in the journey after the tutorial levels
                        Journey.Main.UseItem(PowerUp.Hint);
                        _hintButton.Count = Journey.Main.GetItemCount(PowerUp.Hint);
                    }

                    AnalyticsManager.Instance.SpendPowerUp(PowerUp.Hint, LevelName);

                    // HintLevel 1 marks the first hint as paid, so later toggles in this game skip
                    // the charge.
                    _game.HintLevel = 1;
                }

                // Level 4 always explains the hint button; elsewhere this happens only the first
                // time.
                if (_journeyLevel.LevelIndex == 4 || !HintFlags.HasShownHintEnabledHint)
                {
                    await ShowInstructionsAsync(
                        LocalizableString.Localize("THE HINT BUTTON HIGHLIGHTS THE NEXT MATCH TO COLLECT!"),
                        VoiceOverKey.None,
                        null,
                        null,
                        LocalizableString.Localize("GOT IT"),
                        false,
                        ClearHintCondition.Any);

                    HintFlags.HasShownHintEnabledHint.Value = true;

                    ExpandHintButton();

                    UpdateHighlighter();

                    // redisplay goal after initial goal found
                    if (_journeyLevel.LevelIndex < 20)
                    {
                        ShowHint(LocalizableString.Formattable($"NOW UNCOVER THE {_hintGenerator.HighlightedValueName}'S!"));
                    }
                }
                else if (!HintFlags.HasShownHintAutoplayButtonHint && _journeyLevel.LevelIndex != 4)
                {
                    // point to the playback button if it's not the first time with hint power up.
                    // don't do this on level 4 so the user doesn't confuse this with the autoplay request that happens there
                    ExpandHintButton();

                    PointAtControl(_hintButton, pointOffset: new Vector2(0, 35), arrowOffset: new Vector2(50, 0));

                    ShowHint(LocalizableString.Localize("THE AUTOPLAY BUTTON UNCOVERS THE NEXT MATCH!"));

                    HintFlags.HasShownHintAutoplayButtonHint.Value = true;     // we'll show this only the first time the user sees this version of the game

                    UpdateHighlighter();
                }
                else
                {
                    // redisplay goal after initial goal found
                    ExpandHintButton();

                    UpdateHighlighter();

                    if (_journeyLevel.LevelIndex < 20)
                    {
                        ShowHint(LocalizableString.Formattable($"UNCOVER THE {_hintGenerator.HighlightedValueName}'S!"));
                    }
                }

                ClearSelection(true);
            }
        }

        /// <summary>
        /// Reads _journeyLevel without a null check, so it must run only in a journey level.
        /// </summary>
        private void ExpandHintButton()
        {
            _hintHighlightingEnabled = true;
            _hintButton.Image = Theme.HintButtonActiveTexture;
            _hintButton.SecondaryImage = Theme.HintButtonPlayTexture;

            _hintGenerator.HintMode = HintMode.Play;

            // On level 4 the button is not expanded.
            if (_journeyLevel.LevelIndex != 4)
            {
                _hintButton.Expand(true);
            }

            ArrangeTopBar();
        }

        /// <summary>
        /// Rewind mode and levels 1–20 are free. Later levels are free only when the next hint
        /// level is already paid for: HintLevel 2 with next level 2 shows free, next level 3 shows
        /// the price.
        /// </summary>
        private void UpdateHintButton()
        {
            if (_journeyLevel is null)
            {
                if (_hintButton.Visible)
                {
                    _hintButton.Visible = false;
                }
                return;
            }

            if (_hintHighlightingEnabled)
            {
                _hintButton.Image = Theme.HintButtonActiveTexture;
            }
            else
            {
                _hintButton.Image = Theme.HintButtonTexture;
            }

            if (_hintGenerator.HintMode == HintMode.Rewind)
            {
                // the hint is free if we are in rewind hint mode
                _hintButton.SecondaryImage = Theme.HintButtonRewindTexture;
                _hintButton.IsFree = true;
            }
            else
            {
                _hintButton.SecondaryImage = Theme.HintButtonPlayTexture;

                if (_journeyLevel.LevelIndex is >= 1 and <= 20)
                {
                    // the hint is free if this is one of the first 20 levels in the journey 
                    _hintButton.IsFree = true;
                }
                else
                {
                    // monetize the hint if we are going to have to play back a move
                    if (_hintGenerator.GetNextHintLevel(_journeyLevel, _game) <= _game.HintLevel)
                    {
                        _hintButton.IsFree = true;
                    }
                    else
                    {
                        _hintButton.IsFree = false;
                    }
                }
            }
        }

        private async void HintPowerDown()
        {
            // disable hint highlighting
            if (_hintHighlightingEnabled)
            {
                _hintHighlightingEnabled = false;
                _hintGenerator.HintMode = HintMode.Play;
                _hintButton.Count = Journey.Main.GetItemCount(PowerUp.Hint);

                UpdateHintButton();

                ClearSelection(true);
                UpdateHighlighter();

                // Level 4 always shows how to turn hints back on; elsewhere this happens only the
                // first time.
                if (!HintFlags.HasShownHintDisableHint || _journeyLevel.LevelIndex == 4)
                {
                    await ShowInstructionsAsync(
                        LocalizableString.Localize("HINTS ARE NOW OFF!") + "\r\n" + LocalizableString.Localize("TAP THE HINT BUTTON TO TURN THEM ON AGAIN"),
                        VoiceOverKey.None,
                        null,
                        null,
                        LocalizableString.Localize("GOT IT"),
                        false,
                        ClearHintCondition.Any);

                    HintFlags.HasShownHintDisableHint.Value = true;
                }
            }
        }

        /// <summary>
        /// Plays one hint step in journey levels, switching highlighting on if it was off.
        /// </summary>
        private async void HintPlayback()
        {
            // if we're in journey mode, we can play the next moves. 
            if (_journeyLevel is null)
            {
                return;
            }

            var nextHintLevel = _hintGenerator.GetNextHintLevel(_journeyLevel, _game);
            // A purchase is needed only past level 20, and only when the next hint goes deeper
            // than the HintLevel already paid for.
            var hintRequiresPurchase = _journeyLevel.LevelIndex > 20 && nextHintLevel > _game.HintLevel;

            // With no item available and PowerUpPurchase returning false, this returns before any
            // state changes.
            if (hintRequiresPurchase && !Journey.Main.CanUseItem(PowerUp.Hint) && !PowerUpPurchase(PowerUp.Hint))
            {
                return;
            }

            if (!_hintHighlightingEnabled)
            {
                _hintHighlightingEnabled = true;
                _hintButton.Expand(true);
                UpdateHintButton();
                ArrangeTopBar();
            }

            // do description about autoplay button the first time hint playback is allowed
            if (!HintFlags.HasShownHintAutoplayButtonHint)
            {
                PointAtControl(_hintButton, pointOffset: new Vector2(0, 35), arrowOffset: new Vector2(50, 0));

                ClearHintAfter(ClearHintCondition.Any);

                await ShowInstructionsAsync(LocalizableString.Localize("THE AUTOPLAY BUTTON UNCOVERS THE NEXT MATCH!"),
                    VoiceOverKey.None,
                    null,
                    null,
                    LocalizableString.Localize("GOT IT"),
                    false,
                    ClearHintCondition.Manual);

                ClearHints(ClearHintCondition.Any);

                HintFlags.HasShownHintAutoplayStartHint.Value = true;
                HintFlags.HasShownHintAutoplayButtonHint.Value = true;
            }

            if (hintRequiresPurchase)
            {
                // charge for playing back a move in the hint generator
                Journey.Main.UseItem(PowerUp.Hint);
                AnalyticsManager.Instance.SpendPowerUp(PowerUp.Hint, LevelName);
                _hintButton.Count = Journey.Main.GetItemCount(PowerUp.Hint);
            }

            // HintLevel only ever rises, recording the deepest hint paid for.
            if (nextHintLevel > _game.HintLevel)
            {
                _game.HintLevel = nextHintLevel;
            }

            // play a single hint back
            PlayNextHint();
        }

        #endregion

        #region GameMenu Handlers

        private void GameMenu_OnButtonPressed(object sender, GameMenuButton button)
        {
            switch (button)
            {
                case GameMenuButton.SkipGame:
                    GameMenu_OnSkipGameButtonPressed();
                    break;

                case GameMenuButton.Restart:
                    GameMenu_OnRestartButtonPressed();
                    break;

                case GameMenuButton.Quit:
                    NavigateBack();
                    break;

                case GameMenuButton.Solve:
                    GameMenu_OnSolveButtonPressed();
                    break;
                
                // Hint is ignored outside journey levels; unlisted values do nothing.
                case GameMenuButton.Hint when _journeyLevel != null:
                    PlayNextHint();
                    break;
            }
        }

        /// <summary>
        /// Alternates modes. In Play it animates the moves up to the next match and switches to
        /// Rewind. In Rewind it takes those moves back, keeps them redoable and switches to Play.
        /// </summary>
        private async void PlayNextHint()
        {
            // Captured before the moves are fetched; the branch below follows this value, not the
            // current mode.
            var lastHintMode = _hintGenerator.HintMode;
            
            // make sure selected cards aren't covered by available match highlight during playback, so they don't appear to be matchable.
            ClearSelection(true);
            UpdateHighlighter();

            // Copied into a list so the count and the loop below see the same moves.
            var moves = new List<CardMove>(_hintGenerator.GetMovesToNextMatch(_journeyLevel, _game, UndoMoveAndRestorePowerup));

            ClearHints(ClearHintCondition.Any);
            UpdateTutorialState();
            _goalView.ResetGoalCount(_game.MatchesRemainingCount);
            UpdateDisabledCards();
            UpdateMovableCards(false);
            UpdateHighlighter();

            if (lastHintMode == HintMode.Play)
            {
                // playback moves from the start
                var playbackSpeed = GetPlaybackSpeed(moves.Count, TimeSpan.FromSeconds(2.5));
                await PlaybackMoves(moves, playbackSpeed);
                UpdateDisabledCards();
                UpdateMovableCards(false);
                UpdateHighlighter();

                // after the first playback, switch to rewind mode next time.
                _hintGenerator.HintMode = HintMode.Rewind;

                // The rewind tip shows once and only after level 5; it re-arms the redo tip.
                if (!HintFlags.HasShownRewindHint && _journeyLevel.LevelIndex > 5)
                {
                    UpdateHintButton();

                    PointAtControl(_hintButton, pointOffset: new Vector2(0, 35), arrowOffset: new Vector2(50, 0));
                    ClearHintAfter(ClearHintCondition.Any);

                    ShowHint(LocalizableString.Localize("THE REWIND BUTTON REWINDS THE HINT.") + "\r\n" + LocalizableString.Localize("TRY IT NOW!"), ClearHintCondition.Any, minimumDuration: TimeSpan.FromSeconds(1));

                    HintFlags.HasShownRewindHint.Value = true;          // only show this once
                    HintFlags.HasShownRewindRedoHint.Value = false;     // show this instruction next time instead
                }
                else if (_availableMatchMove != null && _journeyLevel.LevelIndex < 20)
                {
                    // On early levels, names the value of the next available match.
                    var goalName = Card.GetValueName(_availableMatchMove.Sources[0].TopCard.Value);
                    ShowHint(LocalizableString.Formattable($"NOW COLLECT THE {goalName}'S!"));
                }
            }
            else if (lastHintMode == HintMode.Rewind)
            {
                // rewinding move by move

                foreach (var move in moves)
                {
                    _game.RestoreMove(move);
                }

                _game.RestoreRedoCount(moves.Count);     // this gives the user the ability to play the moves back, unless they undo
                _hintGenerator.HintMode = HintMode.Play; // playback next time instead 

                UpdateRedoButtonState();
                
                if (!HintFlags.HasShownRewindRedoHint)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("AFTER REWINDING, USE THE REDO BUTTON TO REPLAY THE HINT AT YOUR OWN PACE"),
                        VoiceOverKey.None,
                        null,
                        null,
                        LocalizableString.Localize("GOT IT"),
                        false,
                        ClearHintCondition.Manual);

                    PointAtControl(_powerUp1Button, pointOffset: new Vector2(25, -25), arrowOffset: new Vector2(0, -50));
                    ClearHintAfter(ClearHintCondition.Any);

                    ShowHint(LocalizableString.Localize("EACH TIME YOU PRESS THE REDO BUTTON, YOU'LL PLAY BACK THE NEXT HINT MOVE.") + "\r\n" + LocalizableString.Localize("TRY IT NOW!"));

                    HintFlags.HasShownRewindRedoHint.Value = true;
                }
            }

            UpdateHintButton();
        }

        /// <summary>
        /// Series games start a new game when allowed. Journey skips complete the level with a null
        /// game and move on. Free play asks for confirmation first.
        /// </summary>
        private async void GameMenu_OnSkipGameButtonPressed()
        {
            if (_gameSeries is not null)
            {
                // new game in quick or daily play
                if (_gameSeries.CanStartNewGame)
                {
                    Trace.Write(WellKnownTraceSource.Debug, "NewGame");

                    var game = _gameSeries.GetNewGame();
                    _levelInfo = _gameSeries.GetLevelInfo();

                    StartInternal(game, _levelTheme, _enabledPowerUps);
                }
            }
            else
            {
                bool quit;

                // this is journey mode or free play
                if (IsJourney)
                {
                    _journeyLevel.Complete(null);
                    NextJourneyLevel();
                }
                else if (!_isInTutorial)
                {
                    if (_isFreePlay || HintFlags.EveryGameIsWinnable)
                    {
                        var result = await ShowInstructionsAsync(LocalizableString.Localize("QUIT THIS GAME?"),
                            voiceOverKey: VoiceOverKey.None, buttonText: LocalizableString.Localize("YES, QUIT!"), lightDismiss: true);

                        quit = result == InstructionsView.ButtonId.Ok;
                    }
                    else
                    {
                        // The "every game is winnable" prompt appears once, since the flag is set
                        // whatever the player answers.
                        var result = await ShowInstructionsAsync(LocalizableString.Localize("DID YOU KNOW?") + "\r\n" + LocalizableString.Localize("EVERY GAME IS WINNABLE!"),
                            voiceOverKey: VoiceOverKey.Hint_Winnable, buttonText: LocalizableString.Localize("QUIT ANYWAY!"), lightDismiss: true);

                        quit = result == InstructionsView.ButtonId.Ok;

                        HintFlags.EveryGameIsWinnable.Value = true;
                    }

                    if (quit)
                    {
                        SkipLevel();
                    }
                }
            }
        }

        /// <summary>
        /// Generator levels take precedence over free play; other game types do nothing here.
        /// </summary>
        private void SkipLevel()
        {
            if (_levelGenerator != null)
            {
                _levelGenerator.SkipGame();
                NextLevel();
            }
            else if (_isFreePlay)
            {
                // a new random game
                StartFreePlay(_game.Parameters, 0);
            }
        }

        private void GameMenu_OnRestartButtonPressed()
        {
            AnalyticsManager.Instance.RestartLevel(LevelName);

            RestartGame();
        }

        private void RestartGame()
        {
            // make sure selected cards aren't covered by available match highlight during playback, so they don't appear to be matchable.
            ClearSelection(true);
            UpdateHighlighter();

            // Undoes every move through UndoMoveAndRestorePowerup, back to the initial deal.
            while (_game.CanUndo)
            {
                UndoMoveAndRestorePowerup();
            }

            ClearHints(ClearHintCondition.Any);
            UpdateTutorialState();
            _goalView.ResetGoalCount(_game.MatchesRemainingCount);
            // A restart also resets the stuck count, so the stuck hints at 5 and 10 can fire
            // again.
            _stuckCount = 0;
            UpdateDisabledCards();
            UpdateMovableCards(false);
            UpdateHighlighter();
        }

        private async void GameMenu_OnSolveButtonPressed()
        {
            // Restarts first so the solver and the replay both begin from the initial deal.
            RestartGame();

            ClearHints(ClearHintCondition.Any);

            var solver = new GameSolver();
            solver.SetSolverParameters(_game.Parameters);

            var solved = solver.Solve(_game);

            if (solved)
            {
                // playback moves from the start
                await ReplayGame();
            }
        }

        #endregion

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The string has to match the property name exactly.
            if (e.PropertyName == "IsDeveloperModeEnabled")
            {
                ApplyDeveloperMode();
            }
        }

        private void ApplyDeveloperMode()
        {
            _gameMenu.IsSolveEnabled = Settings.Instance.IsDeveloperModeEnabled;
        }

        /// <summary>
        /// Stops sounds and result animations before leaving. Nothing navigates if there is no page
        /// to go back to.
        /// </summary>
        private void NavigateBack()
        {
            // only if we're not just stopping the game.
            _gameIntroSound?.Stop(TimeSpan.FromSeconds(1.5));
            _gameIntroSound = null;

            _gameOverView.StopAnimation();  // because kind of weird if we are replaying it and it shows up on main screen...

            _rewardView.StopAnimation();
            _cardFallView.StopAnimation();

            var nav = Scene.Navigation;
            if (nav.CanNavigateBack)
            {
                nav.NavigateBack();
            }
        }

        internal void OnNavigatedTo(NavigationEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Forward)
            {
                Enabled = false;            // don't use input until the first goal animation is displayed.
                _gameMenu.Hide();

                // reset the appearance every time we navigate back to this page
                ApplyThemeMode();
            }
        }

        internal void OnNavigatedFrom(NavigationEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Back)
            {
                // make sure we can't do anything while page is navigating
                Enabled = false;
            }
        }

        internal void ApplyThemeMode()
        {
            // other things that can change with theme mode
            _seedBackground.ForegroundColor = Theme.NormalTextColor;
            _seedView.ForegroundColor = Theme.NormalTextColor;
            _menuButton.ForegroundColor = Theme.NormalTextColor;
            _hintButton.ForegroundColor = Theme.NormalTextColor;
            _undoButton.ForegroundColor = Theme.NormalTextColor;
            _undoAltButton.ForegroundColor = Theme.NormalTextColor;
            _powerUp1Button.ForegroundColor = Theme.NormalTextColor;
            _powerUp2Button.ForegroundColor = Theme.NormalTextColor;
            _powerUp3Button.ForegroundColor = Theme.NormalTextColor;
            _powerUp4Button.ForegroundColor = Theme.NormalTextColor;
            _helpButton.ForegroundColor = Theme.NormalTextColor;

            _cutSceneView.ApplyThemeMode();
            _gameOverView.ApplyThemeMode();
            _rewardView.ApplyThemeMode();
            _cardFallView.ApplyThemeMode();
            _gameMenu.ApplyThemeMode();
        }

        /// <summary>
        /// Only ever extends the end time: with the end at 10 s and the clock at 8 s, a 1 s
        /// duration leaves 10 s and a 3 s duration makes it 11 s.
        /// </summary>
        private void EnsureAnimationEndTime(TimeSpan duration)
        {
            var end = _gameTimer.TotalGameTime.Add(duration);

            if (end > _animationEndTime)
            {
                _animationEndTime = end;
            }
        }

        /// <summary>
        /// Hides the controls and schedules the result screen after the card animations. Counting
        /// and analytics happen at once, not after the delay.
        /// </summary>
        private void OnGameOver()
        {
            // don't use input during lose state
            Enabled = false;

            _menuButton.Visible = false;
            _hintButton.Visible = false;
            _undoButton.Visible = false;
            _undoAltButton.Visible = false;
            _powerUp1Button.Visible = false;
            _powerUp2Button.Visible = false;
            _powerUp3Button.Visible = false;
            _powerUp4Button.Visible = false;
            _helpButton.Visible = false;
            ArrangeTopBar();

            // wait for card animations to finish playing
            if (_gameTimer.TotalGameTime < _animationEndTime)
            {
                // Waits out the remaining animation plus 500 ms: with the end at 12.0 s and the
                // clock at 11.2 s, the delay is 1.3 s.
                var delay = _animationEndTime - _gameTimer.TotalGameTime + TimeSpan.FromMilliseconds(500);

                // stop the ambient game background sound 
                _gameTimer.Delay(delay, () =>
                {
                    SoundPlayerQueue.Default.Stop(TimeSpan.FromMilliseconds(3500));
                });

                _gameTimer.Delay(delay, () =>
                {
                    DoGameOver();
                });
            }
            else
            {
                // On this path the ambient sound is not stopped here.
                DoGameOver();
            }

            // Runs immediately on both paths, before DoGameOver.
            Settings.Instance.GameCounter++;
            
            AnalyticsManager.Instance.CompleteLevel(LevelName);
            if (IsJourney)
            {
                AnalyticsManager.Instance.LevelUp(_journeyLevel.LevelIndex);
            }
        }

        /// <summary>
        /// Waits for the cut scene, then clears the timer before the 250 ms and 600 ms delays below
        /// are scheduled, so that clear cannot cancel them.
        /// </summary>
        private async void DoGameOver()
        {
            // first, wait for the cut scene to close, if we are done with it...
            await _cutSceneView.WaitForClose();

            // ok... exit all swirling animations
            _gameTimer.Clear();
            _layoutSpriteBatch.Clear();
            _cardSpriteBatch.Clear();

            // make sure the rounded box is hidden
            _roundedBoxState = RoundedBoxState.Hidden;
            ArrangeRoundedBox();
            
            ClearHints(ClearHintCondition.Any);

            // animate the cards falling and then show the result...
            await _cardFallView.StartAnimationAsync(_game, WindowBounds, _cardSize);

            // stop game sound effect if it's still playing...
            _gameIntroSound?.Stop(TimeSpan.FromSeconds(1.5));
            _gameIntroSound = null;

            _goalView.Visible = true;
            _seedBackground.Visible = true;
            _seedView.Visible = true;

            // just have this in case it did not get cleared because of required animations
            _layoutSpriteBatch.Clear();

            _gameTimer.DelayMilliseconds(250, () =>
            {
                _cardFallView.StopAnimation();
            });

            _gameTimer.DelayMilliseconds(600, () =>
            {
                // this makes the goal appear after the cards fall off the screen, in case it would obscure the goal
                // count... if it obscures it modestly, there will be an animation to remove cards from the foundations.
                _goalView.ResetGoalCount(_game.DeckCount);
            });

            // at the end of a level, display game over...
            if (_gameSeries is not null)
            {
                // increment to the next level in quick or daily play, or show a daily play complete...
                _gameSeries.CompleteLevel();

                // make sure that we sync progress quickly at this point, so the user can see their
                // progress updated on the Main Menu and on the series level select screen.
                _ = GameClient.Instance.SyncProgressAsync();

                // The sync was started without awaiting, so it runs alongside the cut scene.
                await ShowSeriesLevelCutScene();
            }
            else if (_journeyLevel is not null)
            {
                // complete the current level in the journey... maybe there will be a reward to collect.
                _journeyLevel.Complete(_game);

                await ShowJourneyLevelCutScene();
            }
            else
            {
                // free play level, which is a single game.
                if (_levelGenerator is not null)
                {
                    // Generator games cannot be replayed from the result screen.
                    _gameOverView.IsReplayEnabled = false;
                    _levelGenerator.CompleteGame();
                }
                else
                {
                    _gameOverView.IsReplayEnabled = true;
                }
                await ShowFreePlayGameComplete();
            }
        }
        
        /// <summary>
        /// Origin is floored and size rounded up: corners (0.5, 0.5) and (10.2, 20.2) give X 0, Y
        /// 0, width 10, height 20.
        /// </summary>
        private Rectangle GetWindowBounds()
        {
            var topLeft = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Left, Scene.Game.WindowBounds.Top));
            var bottomRight = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Right, Scene.Game.WindowBounds.Bottom));

            return new Rectangle
            (
                (int)Math.Floor(topLeft.X),
                (int)Math.Floor(topLeft.Y),
                (int)Math.Ceiling(bottomRight.X - topLeft.X),
                (int)Math.Ceiling(bottomRight.Y - topLeft.Y)
            );
        }
    }
}
