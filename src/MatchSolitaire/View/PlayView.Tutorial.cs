/*
 * Runs the end-of-game flow and scripts the first three journey levels as a guided tutorial inside
 * the play view. When a game ends, the rating helpers feed the game-over view, and the button the
 * player presses decides the next step: go back, replay the same game by undoing every move, or
 * continue to the next series level, the series-complete scene or the next journey level.
 * UpdateTutorialState reads the move count and the shared TutorialSeries level and step to choose
 * the highlighted card value, finger animation, instruction text and input limits. Each stage is
 * set up once, because the step number is stored when the stage begins; later calls at the same
 * stage only refresh reminders or undo wrong moves. ResetTutorialState clears that shared step
 * state, and ShowInstructionsAsync shows one instruction with an optional voice-over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Analytics;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace MatchSolitaire.View
{
    public sealed partial class PlayView : Control
    {
        /// <summary>
        /// Tutorial games always rate 0. Otherwise the level generator takes precedence over the
        /// game series, and with neither present the rating is 0.
        /// </summary>
        private float GetRating()
        {
            float rating;
            if (_isInTutorial)
                rating = 0.0f;
            else if (_levelGenerator != null)
                rating = _levelGenerator.GetRating();
            else if (_gameSeries != null)
                rating = _gameSeries.GetRating();
            else
                rating = 0.0f;
            return rating;
        }

        /// <summary>
        /// Uses the same precedence as GetRating. On the generator path the streak rating is
        /// computed from the generator's current streak count, while a series supplies its own
        /// value directly.
        /// </summary>
        private float GetStreakRating()
        {
            float rating;
            if (_isInTutorial)
                rating = 0.0f;
            else if (_levelGenerator != null)
                rating = _levelGenerator.CalculateStreakRating(_levelGenerator.GetStreakCount());
            else if (_gameSeries != null)
                rating = _gameSeries.GetStreakRating();
            else
                rating = 0.0f;
            return rating;
        }

        /// <summary>
        /// Both ratings are computed before the game-over view is awaited, so they reflect the
        /// finished game. Only Replay keeps the player in this view; Quit and any other button both
        /// navigate back.
        /// </summary>
        private async Task ShowFreePlayGameComplete()
        {
            var rating = GetRating();
            var streakRating = GetStreakRating();
            await _gameOverView.ShowAsync(_levelTheme, rating, streakRating, _game);
            if (_gameOverView.ButtonPressed == GameOverButton.Quit)
            {
                NavigateBack();
            }
            else if (_gameOverView.ButtonPressed == GameOverButton.Replay)
            {
                Trace.Write(1601741515u, "ReplayFreePlay");

                // Undoing one move at a time until CanUndo is false returns the deal to its
                // starting layout and gives back any spent powerups, so StartInternal restarts the
                // same game object with the same theme and powerups.
                while (_game.CanUndo)
                    UndoMoveAndRestorePowerup();
                
                StartInternal(_game, _levelTheme, _enabledPowerUps);
            }
            else
            {
                NavigateBack();
            }            
        }

        /// <summary>
        /// Replay is switched off before the view is shown, so a series level can only be quit or
        /// continued. Any button other than Quit goes on to the next series step.
        /// </summary>
        private async Task ShowSeriesLevelCutScene()
        {
            var rating = GetRating();
            var streakRating = GetStreakRating();
            _gameOverView.IsReplayEnabled = false;
            await _gameOverView.ShowAsync(_levelTheme, rating, streakRating, _game);

            if (_gameOverView.ButtonPressed == GameOverButton.Quit)
            {
                NavigateBack();
            }
            else
            {
                await OnSeriesLevelCutSceneComplete();
            }
        }

        /// <summary>
        /// The series is read into a local first and is then used both for the completion check and
        /// for StartSeries. A completed series goes to the completion scene; otherwise play
        /// restarts within the same series, possibly after an interstitial ad.
        /// </summary>
        private async Task OnSeriesLevelCutSceneComplete()
        {
            var series = _gameSeries;
            if (series.IsComplete)
            {
                ShowSeriesCompleteCutScene();
            }
            else
            {
                if (AdManager.Instance.CanShowInterstitialAd)
                {
                    // Sound is stopped with a one-second span, and the scene is hidden while the
                    // ad is awaited. It is shown again before StartSeries, so the next level is
                    // never started behind a hidden scene.
                    SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1.0));
                    Scene.Visible = false;
                    await AdManager.Instance.ShowInterstitialAdAsync();
                    Scene.Visible = true;
                }

                StartSeries(series);
            }
        }

        /// <summary>
        /// Declared async void, so the caller gets no task and continues at once. It hides the goal
        /// and seed views, then shows either the journey reward view on the daily background or the
        /// series cut scene, and navigates back only after that view's await completes.
        /// </summary>
        private async void ShowSeriesCompleteCutScene()
        {
            _goalView.Visible = false;
            _seedBackground.Visible = false;
            _seedView.Visible = false;

            if (Journey.IsActive)
            {
                PlayScene.ChangeBackground("Backgrounds/background_daily.png");
                var info = _gameSeries.GetRewardInfo();
                // The series' completed-level count is passed to the reward view under this name.
                int nextSeriesRequiredLevelCompletedCount = _gameSeries.GetCompletedCount();
                var streakCount = _gameSeries.GetStreakCount();
                var streakMultiplier = _gameSeries.GetStreakMultiplier();
                await _rewardView.ShowAsync(info, LevelName, nextSeriesRequiredLevelCompletedCount, streakCount, streakMultiplier);
            }
            else
            {
                var cutSceneInfo = _gameSeries.CutSceneInfo;
                // Only a positive unlock id changes the deck theme; zero or a negative value
                // leaves the player's current setting alone. The setting is written before the cut
                // scene appears.
                if (_gameSeries.UnlockDeckThemeId > 0)
                {
                    Settings.Instance.DeckTheme = _gameSeries.UnlockDeckThemeId;
                }

                await _cutSceneView.ShowAsync(cutSceneInfo);
            }

            OnSeriesCompleteCutSceneComplete();
        }

        private void OnSeriesCompleteCutSceneComplete()
        {
            NavigateBack();
        }

        /// <summary>
        /// Mirrors the non-journey branch of ShowSeriesCompleteCutScene, applying a positive
        /// deck-theme unlock and then awaiting the cut scene, but it leaves the goal and seed views
        /// as they are before navigating back.
        /// </summary>
        private async void ShowSeriesCompleteScene()
        {
            var cutSceneInfo = _gameSeries.CutSceneInfo;
            if (_gameSeries.UnlockDeckThemeId > 0)
            {
                Settings.Instance.DeckTheme = _gameSeries.UnlockDeckThemeId;
            }

            await _cutSceneView.ShowAsync(cutSceneInfo);
            NavigateBack();
        }

        /// <summary>
        /// Builds the journey game-over screen from the level's position within its section and the
        /// section that follows. Replay restarts the same game by undoing every move; any other
        /// button continues the journey flow.
        /// </summary>
        private async Task ShowJourneyLevelCutScene()
        {
            var levelCount = _journeySection.LevelCount;
            // Gives a 1-based position within the section. For example, level index 12 in a
            // section starting at index 10 gives 12 - 10 + 1 = 3.
            var sectionLevelIndex = _journeyLevel.LevelIndex - _journeySection.StartLevelIndex + 1;
            // The section that follows starts one past this section's end index. The bool result
            // is not checked, so the view receives whatever the out value holds when no section
            // follows.
            Journey.Main.TryGetSection(_journeySection.EndLevelIndex + 1, out var nextJourneySection);
            var nextJourneyLevelIndex = _journeyLevel.LevelIndex + 1;
            var reviveEnabled = false;

            // Replay is offered only above level index 10, so from index 11 onward. The early
            // journey levels offer no replay.
            _gameOverView.IsReplayEnabled = _journeyLevel.LevelIndex > 10;
            await _gameOverView.ShowAsync(_levelTheme, sectionLevelIndex, levelCount, nextJourneySection, nextJourneyLevelIndex, false, reviveEnabled, LevelName, _game, _journeyLevel);
            if (_gameOverView.ButtonPressed == GameOverButton.Replay)
            {
                Trace.Write(2582124365u, "ReplayJourney");

                while (_game.CanUndo)
                    UndoMoveAndRestorePowerup();

                StartInternal(_game, _levelTheme, _enabledPowerUps);
            }
            else
            {
                OnJourneyLevelCutSceneComplete();
            }
        }

        private void OnJourneyLevelCutSceneComplete()
        {
            // Below index 3 the journey goes straight to the next level without returning to the
            // previous screen, so the early levels run back to back. From index 3 onward the
            // player is sent back.
            if (_journeyLevel.LevelIndex < 3)
            {
                NextJourneyLevel();
            }
            else
            {
                NavigateBack();
            }
        }

        private void OnJourneySectionCutSceneComplete()
        {
            NextJourneyLevel();
        }

        /// <summary>
        /// Async void like the other cut-scene handlers: it shows a fixed completion header and
        /// button text, then navigates back after the cut scene's await completes.
        /// </summary>
        private async void OnJourneyComplete()
        {
            var cutSceneInfo = new CutSceneInfo()
            {
                HeaderText = LocalizableString.Localize("JOURNEY COMPLETE!"),
                ButtonText = LocalizableString.Localize("CONTINUE"),
            };

            await _cutSceneView.ShowAsync(cutSceneInfo);
            NavigateBack();
        }

        /// <summary>
        /// Does nothing unless a journey section is set and the level index is at most 3. The level
        /// index picks one of three scripted lessons, and the move count picks the stage within it.
        /// Stage setup runs only while ActiveStep differs from that stage's number, so repeated
        /// calls do not restart animations or re-send analytics.
        /// </summary>
        private void UpdateTutorialState()
        {
            int journeyLevelIndex;
            var tutorial = TutorialSeries.Instance;
            if (_journeySection != null && _journeyLevel.LevelIndex <= 3)
            {
                journeyLevelIndex = _journeyLevel.LevelIndex;
            }
            else
            {
                return;
            }

            // Once set, GetRating and GetStreakRating return 0 for this game.
            if (!_isInTutorial)
                _isInTutorial = true;

            var moveCount = _game.MoveCount;
            // The first call on a new tutorial level resets every input restriction to a baseline:
            // drag allowed, long press off and no card, stack or drag limits. It also resets the
            // step to 0, so limits left over from the previous level are not carried over.
            if (tutorial.ActiveLevel != journeyLevelIndex)
            {
                _disableDrag = false;
                _disableLongPress = true;
                _disableFreeCells = false;
                _enabledCardIndex = null;
                _enabledCardValue = null;
                _disableCoveredCards = false;
                _tapOnStackIndex = null;
                _dragFromStackIndex = null;
                _dragToStackIndex = null;

                _hasDisabledCards = false;
                tutorial.ActiveLevel = journeyLevelIndex;
                tutorial.ActiveStep = 0;
            }

            // Level 1 teaches tap-to-collect only: drag and free cells stay off. Moves 0 to 4
            // highlight 3, 4, 5, 2 and Ace in that order, and five or more moves simply clear the
            // guidance.
            if (journeyLevelIndex == 1)
            {
                // ActiveStep is 0 only before the first stage setup on this level, so the intro
                // music starts once per level.
                if (tutorial.ActiveStep == 0)
                {
                    SoundPlayerQueue.Default.Play(Theme.IntroMusic);
                }

                if (moveCount == 0)
                {
                    HighlightCardValue(CardValue.Three);
                    if (tutorial.ActiveStep != 1)
                    {
                        _disableDrag = true;
                        _disableFreeCells = true;
                        _enabledCardIndex = null;
                        _enabledCardValue = null;
                        _tapOnStackIndex = null;
                        _dragFromStackIndex = null;
                        _dragToStackIndex = null;

                        _disableCoveredCards = false;

                        // The finger is stopped, hidden and moved over stack 1 before it reappears
                        // 0.25 s later with the tap animation, so it is shown only at its new
                        // place.
                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;
                        _tapOnStackIndex = 1;
                        ArrangeFingerPointer(_cardSize);
                        _gameTimer.DelaySeconds(0.25, () =>
                        {
                            _fingerSprite.StartTapAnimation();
                            _fingerSprite.IsVisible = true;
                        });

                        PointAtControl(null);

                        _roundedBoxState = RoundedBoxState.Hidden;
                        ArrangeRoundedBox();

                        tutorial.ActiveStep = 1;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                    }

                    // The goal text is shown only while no stack is selected, so it is not redrawn
                    // while a match is being built.
                    if (_selectedStackViews.Count == 0)
                    {
                        ShowInstructions(LocalizableString.Localize("COLLECT ALL THE 3-OF-A-KIND MATCHES TO WIN!"), VoiceOverKey.Tutorial1_Goal);
                    }
                }
                else if (moveCount == 1)
                {
                    HighlightCardValue(CardValue.Four);
                    if (tutorial.ActiveStep != 2)
                    {
                        _disableDrag = true;
                        _disableFreeCells = true;

                        _enabledCardIndex = null;
                        _enabledCardValue = null;
                        _disableCoveredCards = false;

                        _tapOnStackIndex = null;
                        _dragFromStackIndex = null;
                        _dragToStackIndex = null;

                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;
                        _roundedBoxState = RoundedBoxState.Hidden;
                        ArrangeRoundedBox();
                        ClearHints();

                        // Text and finger set-up for the fours is deferred by 0.5 s. The step is
                        // set to 2 right away, so calls made during the delay do not schedule it a
                        // second time.
                        _gameTimer.DelaySeconds(0.5, () =>
                        {
                            PointAtControl(_goalView, new Vector2(-50f, 50f));
                            ShowInstructions(LocalizableString.Localize("NOW COLLECT THE MATCHING 4'S!"), VoiceOverKey.Tutorial1_CollectFours);
                            PointAtControl(null);
                            _tapOnStackIndex = 1;
                            ArrangeFingerPointer(_cardSize);
                            _gameTimer.DelaySeconds(0.25, () =>
                            {
                                _fingerSprite.StartTapAnimation();
                                _fingerSprite.IsVisible = true;
                            });
                        });

                        tutorial.ActiveStep = 2;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                    }
                    else if (_selectedStackViews.Count == 0)
                    {
                        ShowInstructions(LocalizableString.Localize("TAP TO SELECT THE MATCHING 4'S"), VoiceOverKey.Tutorial1_SelectFours);
                    }
                }
                else if (moveCount == 2)
                {
                    HighlightCardValue(CardValue.Five);
                    if (tutorial.ActiveStep != 3)
                    {
                        _disableDrag = true;
                        _disableFreeCells = true;

                        _enabledCardIndex = null;
                        _enabledCardValue = null;
                        _tapOnStackIndex = null;
                        _dragFromStackIndex = null;
                        _dragToStackIndex = null;

                        // The tap target moves to stack 2 for the third match while the goal view
                        // is pointed at.
                        _tapOnStackIndex = 2;
                        ArrangeFingerPointer(_cardSize);
                        _gameTimer.DelaySeconds(0.25, () =>
                        {
                            _fingerSprite.StartTapAnimation();
                            _fingerSprite.IsVisible = true;
                        });
                        ShowInstructions(LocalizableString.Localize("KEEP COLLECTING MATCHES UNTIL THE GOAL REACHES ZERO!"), VoiceOverKey.Tutorial3_KeepCollecting);
                        PointAtControl(_goalView, new Vector2(-50f, 50f));

                        tutorial.ActiveStep = 3;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                    }
                    else if (_selectedStackViews.Count == 0)
                    {
                        ShowInstructions(LocalizableString.Localize("COLLECT THE NEXT MATCH!"), VoiceOverKey.Tutorial1_CollectNext);
                    }
                }
                else if (moveCount == 3)
                {
                    // From this stage on no tap target is set, and the finger is hidden; only the
                    // value highlight and the remaining-match count guide the player.
                    HighlightCardValue(CardValue.Two);
                    if (tutorial.ActiveStep != 4)
                    {
                        _disableDrag = true;
                        _disableFreeCells = true;

                        _instructionsView.Hide();
                        PointAtControl(null);

                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;

                        ShowInstructions(LocalizableString.Localize("2 MATCHES TO GO!"), VoiceOverKey.Tutorial1_TwoRemaining);

                        tutorial.ActiveStep = 4;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                    }
                    else if (_selectedStackViews.Count == 0)
                    {
                        ShowInstructions(LocalizableString.Localize("COLLECT THE NEXT MATCH!"), VoiceOverKey.Tutorial1_CollectNext);
                    }
                }
                else if (moveCount == 4)
                {
                    HighlightCardValue(CardValue.Ace);
                    if (tutorial.ActiveStep != 5)
                    {
                        _disableDrag = true;
                        _disableFreeCells = true;

                        ShowInstructions(LocalizableString.Localize("1 MATCH TO GO!"), VoiceOverKey.Tutorial1_OneRemaining);

                        tutorial.ActiveStep = 5;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                    }
                    else if (_selectedStackViews.Count == 0)
                    {
                        ShowInstructions(LocalizableString.Localize("COLLECT THE NEXT MATCH!"), VoiceOverKey.Tutorial1_CollectNext);
                    }
                }
                else if (moveCount >= 5)
                {
                    // Step 6 only hides the guidance and, unlike the earlier stages, is not
                    // reported to analytics.
                    if (tutorial.ActiveStep != 6)
                    {
                        _instructionsView.Hide();
                        PointAtControl(null);

                        tutorial.ActiveStep = 6;
                    }
                }
            }
            else if (journeyLevelIndex == 2)
            {
                if (moveCount == 0)
                {
                    HighlightCardValue(CardValue.Ace);
                    if (tutorial.ActiveStep != 1)
                    {
                        _disableDrag = false;
                        _disableFreeCells = true;

                        ShowInstructions(LocalizableString.Localize("STACK THE 2 TO UNCOVER AN A"), VoiceOverKey.Tutorial2_DragTwo);

                        _enabledCardIndex = null;
                        _enabledCardValue = null;
                        _tapOnStackIndex = null;
                        // First drag goes from stack 2 onto stack 3, animated over 1.5 s.
                        _dragFromStackIndex = 2;
                        _dragToStackIndex = 3;

                        ArrangeFingerPointer(_cardSize);
                        _gameTimer.DelaySeconds(0.25, () =>
                        {
                            _fingerSprite.StartDragAnimation(1.5);
                            _fingerSprite.IsVisible = true;
                        });

                        tutorial.ActiveStep = 1;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                    }
                }
                else if (moveCount == 1)
                {
                    HighlightCardValue(CardValue.Ace);
                    if (tutorial.ActiveStep != 2)
                    {
                        _disableDrag = false;
                        _disableFreeCells = true;
                        // A correct first drag leaves exactly two cards on stack 3. Any other
                        // count undoes the move, returning to move 0 with step 1, whose setup is
                        // then skipped because it already ran.
                        if (_playStackViews[3].Stack.Count != 2)
                        {
                            _game.Undo();
                        }
                        else
                        {
                            ShowInstructions(LocalizableString.Localize("NOW STACK THE 3 TO UNCOVER THE OTHER A"), VoiceOverKey.Tutorial2_MoveThreeUncoverAce);

                            _enabledCardIndex = null;
                            _enabledCardValue = null;
                            _tapOnStackIndex = null;
                            _dragFromStackIndex = 1;
                            _dragToStackIndex = 3;

                            ArrangeFingerPointer(_cardSize);
                            _gameTimer.DelaySeconds(0.25, () =>
                            {
                                _fingerSprite.StartDragAnimation(2.0);
                                _fingerSprite.IsVisible = true;
                            });

                            tutorial.ActiveStep = 2;
                            AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                        }
                    }
                }
                else if (moveCount == 2)
                {
                    HighlightCardValue(CardValue.Ace);
                    if (tutorial.ActiveStep != 3)
                    {
                        // The second drag must leave two cards on stack 1; otherwise it is undone
                        // in the same way.
                        if (_playStackViews[1].Stack.Count != 2)
                        {
                            _game.Undo();
                        }
                        else
                        {
                            // Dragging is switched off and the finger switches to tapping stack 1
                            // so the aces are collected by taps.
                            _disableDrag = true;
                            _disableFreeCells = true;

                            _enabledCardIndex = null;
                            _enabledCardValue = null;
                            _dragFromStackIndex = null;
                            _dragToStackIndex = null;

                            _fingerSprite.StopAnimation();
                            _fingerSprite.IsVisible = false;

                            ShowInstructions(LocalizableString.Localize("NOW COLLECT THE A'S!"), VoiceOverKey.Tutorial2_CollectAces);
                            _tapOnStackIndex = 1;
                            ArrangeFingerPointer(_cardSize);
                            _gameTimer.DelaySeconds(0.25, () =>
                            {
                                _fingerSprite.StartTapAnimation();
                                _fingerSprite.IsVisible = true;
                            });

                            tutorial.ActiveStep = 3;
                            AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                        }
                    }
                }
                else if (moveCount == 3)
                {
                    HighlightCardValue(CardValue.Two);
                    if (tutorial.ActiveStep != 4)
                    {
                        _disableDrag = false;
                        _disableFreeCells = true;

                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;

                        _enabledCardIndex = null;
                        _enabledCardValue = null;
                        _tapOnStackIndex = null;
                        // The third drag goes from stack 3 onto stack 2, with a 2-second drag
                        // animation.
                        _dragFromStackIndex = 3;
                        _dragToStackIndex = 2;

                        ArrangeFingerPointer(_cardSize);
                        _gameTimer.DelaySeconds(0.25, () =>
                        {
                            _fingerSprite.StartDragAnimation(2.0);
                            _fingerSprite.IsVisible = true;
                        });

                        ShowInstructions(LocalizableString.Localize("MOVE THE 3 TO UNCOVER THE MATCHING 2'S"), VoiceOverKey.Tutorial2_MoveThreeUncoverTwo);
                        PointAtControl(null);

                        tutorial.ActiveStep = 4;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                    }
                }
                else if (moveCount >= 4)
                {
                    // Until step 5 the layout must end with one card on stack 2 and two on stack
                    // 3. A mismatch is undone, disabled cards are refreshed here because the early
                    // return skips the refresh at the end, and the method stops. From step 5 on
                    // this check is skipped and moves are free.
                    if (tutorial.ActiveStep < 5 && (_playStackViews[2].Stack.Count != 1 || _playStackViews[3].Stack.Count != 2))
                    {
                        _game.Undo();
                        UpdateDisabledCards();
                        return;
                    }

                    if (tutorial.ActiveStep < 5)
                    {
                        _disableDrag = true;
                        _disableFreeCells = true;

                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;

                        tutorial.ActiveStep = 5;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);

                        ShowInstructions(LocalizableString.Localize("NOW COLLECT THE MATCHES"), VoiceOverKey.Tutorial2_CollectMatches);

                        PointAtControl(null);
                    }

                    // With no matches left the guidance is cleared. The one-remaining message is
                    // shown once, guarded by step 6.
                    if (_game.MatchesRemainingCount == 0)
                    {
                        _instructionsView.Hide();
                        PointAtControl(null);
                    }
                    else if (_game.MatchesRemainingCount == 1 && tutorial.ActiveStep != 6)
                    {
                        ShowInstructions(LocalizableString.Localize("1 MATCH TO GO!"), VoiceOverKey.Tutorial1_OneRemaining);
                        tutorial.ActiveStep = 6;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                    }
                }
            }
            else if (journeyLevelIndex == 3)
            {
                if (moveCount == 0)
                {
                    if (tutorial.ActiveStep != 1)
                    {
                        _disableDrag = false;
                        _disableFreeCells = false;

                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;

                        PointAtControl(null);
                        // All cards are disabled first and then the enabled index is set to card
                        // 6, so the lesson starts with a single movable card; the target drag is
                        // from stack 1 into stack 5.
                        DisableAllCards();
                        UpdateDisabledCards();
                        ShowInstructions(LocalizableString.Localize("MOVE THE 3 TO A FREE CELL TO UNCOVER THE MATCHING 4'S!"), VoiceOverKey.Tutorial3_DragThree);

                        _enabledCardIndex = 6;
                        _enabledCardValue = null;

                        _tapOnStackIndex = null;
                        _dragFromStackIndex = 1;
                        _dragToStackIndex = 5;

                        ArrangeFingerPointer(_cardSize);
                        // The finger waits 1.0 s here instead of the usual 0.25 s.
                        _gameTimer.DelaySeconds(1.0, () =>
                        {
                            _fingerSprite.StartDragAnimation(1.5);
                            _fingerSprite.IsVisible = true;
                        });

                        tutorial.ActiveStep = 1;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                    }
                }
                else if (moveCount == 1)
                {
                    if (tutorial.ActiveStep != 2)
                    {
                        // The move counts only if free cell 1 now holds exactly one card;
                        // otherwise it is undone.
                        if (_freeCellViews[1].Stack.Count != 1)
                        {
                            _game.Undo();
                        }
                        else
                        {
                            _disableDrag = true;
                            _disableFreeCells = false;
                            ShowInstructions(LocalizableString.Localize("NOW COLLECT THE MATCH!"), VoiceOverKey.Tutorial3_Collect);
                            _enabledCardIndex = null;
                            _enabledCardValue = null;

                            _dragFromStackIndex = null;
                            _dragToStackIndex = null;

                            _tapOnStackIndex = 1;
                            ArrangeFingerPointer(_cardSize);
                            _gameTimer.DelaySeconds(0.25, () =>
                            {
                                _fingerSprite.StartTapAnimation();
                                _fingerSprite.IsVisible = true;
                            });

                            tutorial.ActiveStep = 2;
                            AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                        }
                    }
                }
                else if (moveCount == 2)
                {
                    if (tutorial.ActiveStep != 3)
                    {
                        _disableDrag = true;
                        _disableFreeCells = false;

                        _enabledCardIndex = null;
                        _enabledCardValue = null;

                        _dragFromStackIndex = null;
                        _dragToStackIndex = null;
                        _disableCoveredCards = false;

                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;
                        ClearHints();
                        // After 0.5 s, covered cards are disabled, the rounded box frames the
                        // collection area with the pointer above it, and the finger taps stack 5.
                        // The step is set to 3 immediately, outside the callback, so calls made
                        // during the delay do not schedule this again.
                        _gameTimer.DelaySeconds(0.5, () =>
                        {
                            _disableCoveredCards = true;
                            UpdateDisabledCards();

                            _roundedBoxState = RoundedBoxState.CollectionArea;
                            ArrangeRoundedBox();
                            PointAtControl(_roundedBox, new Vector2(0f, -120f));
                            ClearHintAfter(ClearHintCondition.Any);
                            ClearHints();
                            _roundedBoxState = RoundedBoxState.CollectionArea;
                            ArrangeRoundedBox();
                            _enabledCardValue = null;
                            UpdateDisabledCards();

                            ShowInstructions(LocalizableString.Localize("COLLECT MATCHES FROM ANYWHERE IN THE BOTTOM TWO ROWS"), VoiceOverKey.Tutorial3_BottomRows);

                            _tapOnStackIndex = 5;
                            ArrangeFingerPointer(_cardSize);
                            _gameTimer.DelaySeconds(0.25, () =>
                            {
                                _fingerSprite.StartTapAnimation();
                                _fingerSprite.IsVisible = true;
                            });
                        });

                        tutorial.ActiveStep = 3;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                    }
                }
                else if (moveCount == 3)
                {
                    if (tutorial.ActiveStep != 4)
                    {
                        _disableDrag = false;
                        _disableFreeCells = false;

                        _enabledCardIndex = null;
                        _enabledCardValue = null;

                        _tapOnStackIndex = null;
                        _dragFromStackIndex = null;
                        _dragToStackIndex = null;

                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;
                        ShowInstructions(LocalizableString.Localize("NICE!") + " " + LocalizableString.Localize("KEEP COLLECTING MATCHES UNTIL THE GOAL REACHES ZERO!"), VoiceOverKey.Tutorial3_KeepCollecting);
                        // Covered cards are re-enabled and all input limits are lifted for the
                        // rest of the level.
                        _disableCoveredCards = false;

                        tutorial.ActiveStep = 4;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                    }
                }
                else if (moveCount >= 4)
                {
                    // Step 5 is reached on the fourth move whatever the layout. After that the
                    // remaining-match count selects the message: 2 gives step 6, 1 gives step 7
                    // and 0 clears the guidance. Counts above 2 leave the guidance unchanged.
                    if (tutorial.ActiveStep < 5)
                    {
                        tutorial.ActiveStep = 5;
                        AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                    }

                    if (_game.MatchesRemainingCount == 2)
                    {
                        if (tutorial.ActiveStep != 6)
                        {
                            PointAtControl(null);
                            ShowInstructions(LocalizableString.Localize("2 MATCHES TO GO!"), VoiceOverKey.Tutorial1_TwoRemaining);

                            _disableCoveredCards = false;
                            PointAtControl(null);

                            tutorial.ActiveStep = 6;
                            AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                        }
                    }
                    else if (_game.MatchesRemainingCount == 1)
                    {
                        if (tutorial.ActiveStep != 7)
                        {
                            ShowInstructions(LocalizableString.Localize("1 MATCH TO GO!"), VoiceOverKey.Tutorial1_OneRemaining);
                            tutorial.ActiveStep = 7;
                            AnalyticsManager.Instance.TutorialStep(tutorial.ActiveLevel, tutorial.ActiveStep);
                        }
                    }
                    else if (_game.MatchesRemainingCount == 0)
                    {
                        // With no matches left the instructions and pointer are cleared, and the
                        // rounded box is hidden again.
                        _instructionsView.Hide();
                        PointAtControl(null);

                        _disableCoveredCards = false;
                        _roundedBoxState = RoundedBoxState.Hidden;
                        ArrangeRoundedBox();
                    }
                }
            }

            // Every tutorial path except the early return in level 2 ends here, so the
            // disabled-card display always matches the flags set above.
            UpdateDisabledCards();
        }

        /// <summary>
        /// Clears the shared TutorialSeries level and step to 0, so the next UpdateTutorialState
        /// call sees a level change and re-applies the baseline restrictions. The tutorial flag is
        /// recomputed from IsJourney and the level index rather than from the journey section that
        /// UpdateTutorialState checks.
        /// </summary>
        private void ResetTutorialState()
        {
            _fingerSprite.StopAnimation();
            _fingerSprite.IsVisible = false;
            _instructionsView.Hide();
            TutorialSeries.Instance.ActiveLevel = 0;
            TutorialSeries.Instance.ActiveStep = 0;
            if (IsJourney && _journeyLevel.LevelIndex <= 3)
            {
                _isInTutorial = true;
            }
            else
            {
                _isInTutorial = false;
            }

            _hintHighlightingEnabled = false;
            PointAtControl(null);
            _disableCoveredCards = false;
            _roundedBoxState = RoundedBoxState.Hidden;
            ArrangeRoundedBox();

            // Modal blur is turned back on, along with the cleared pointer, hints and rounded box.
            Scene.IsModalBlurEnabled = true;
        }

        /// <summary>
        /// Hides any instruction already showing, so only one is shown at a time. The voice-over
        /// starts at once or after the given delay on the game timer, while the text itself is
        /// never delayed. Hints are cleared and the clear condition is set before showing, and the
        /// awaited result is the button the instructions view reports.
        /// </summary>
        private async Task<InstructionsView.ButtonId> ShowInstructionsAsync(string text, VoiceOverKey voiceOverKey = VoiceOverKey.None, TimeSpan? delay = null, bool? lightDismiss = null, string buttonText = null, bool? blurBackground = null, ClearHintCondition clearHintCondition = ClearHintCondition.Any, Vector2 translation = default(Vector2))
        {
            if (_instructionsView.Visible)
            {
                _instructionsView.Hide();
            }

            if (voiceOverKey != VoiceOverKey.None)
            {
                // Only the voice-over is deferred; a null delay plays it immediately.
                if (delay.HasValue)
                {
                    _gameTimer.Delay(delay.Value, () =>
                    {
                        PlayVoiceOver(voiceOverKey);
                    });
                }
                else
                {
                    PlayVoiceOver(voiceOverKey);
                }
            }

            ClearHints();
            ClearHintAfter(clearHintCondition);

            return await _instructionsView.ShowAsync(text, translation, lightDismiss, buttonText, blurBackground);
        }
    }
}
