/*
 * Handles play-view game events by showing hints, pointer arrows and instruction panels when a
 * covered card is touched or dragged, a drop is rejected, a game starts, a deal finishes or no
 * moves remain. Each handler reads game state from _game and view flags, then drives shared UI
 * state: _roundedBoxState, which must be set before ArrangeRoundedBox lays the box out, the
 * pointer arrow placed by PointAtControl before ShowHint, and the persistent one-time HintFlags.
 * OnGameStarting names the level for analytics, resets buttons and hint mode, and picks at most
 * one start-of-level tip for games with no moves yet. It then preloads an ad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Game;
using MatchSolitaire.Analytics;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MatchSolitaire.View
{
    public sealed partial class PlayView : Control
    {
        /// <summary>
        /// Plays the voice-over first, then clears any hint so it does not overlap the instructions
        /// panel, which is shown at zero offset.
        /// </summary>
        void ShowInstructions(string text, VoiceOverKey voiceOverKey)
        {
            PlayVoiceOver(voiceOverKey);
            ClearHints(ClearHintCondition.Any);
            _instructionsView.Show(text, Vector2.Zero, false);
        }

        /// <summary>
        /// Shows instructions with custom button text and no voice-over; a null blurBackground is
        /// passed through unchanged to the panel.
        /// </summary>
        void ShowInstructions(string text, string buttonText, bool? blurBackground = null)
        {
            ClearHints(ClearHintCondition.Any);
            _instructionsView.Show(text, Vector2.Zero, false, buttonText: buttonText, blurBackground: blurBackground);
        }

        /// <summary>
        /// VoiceOverKey.None does nothing. Otherwise any active MediaPlayer song is advanced and
        /// stopped before the voice-over plays, so the voice is not heard over background music.
        /// </summary>
        void PlayVoiceOver(VoiceOverKey voiceOverKey)
        {
            if (voiceOverKey != VoiceOverKey.None)
            {
                if (MediaPlayer.Queue.ActiveSong != null)
                {
                    MediaPlayer.MoveNext();
                    MediaPlayer.Stop();
                }

                Theme.VoiceOverManager.Play(voiceOverKey);
            }
        }

        #region Event Handling

        /// <summary>
        /// At game start with a closed stock, the deal hint is shown instead. Otherwise, if the
        /// touched covered card would match the top card of the first selected stack, the hint
        /// explains that only uncovered cards can match. The selection is then cleared unless a
        /// hint is on screen.
        /// </summary>
        void OnCoveredCardTouched(CardView touchedCardView)
        {
            // Covered card touch

            if (touchedCardView is null)
            {
                return;
            }

            // No moves yet, a stock exists and it is still closed, so the player has to deal
            // before any card can be used.
            if (_game.MoveCount == 0 && _game.HasStock && _game.IsClosed)
            {
                ShowDealHint();
            }
            else if (_selectedStackViews.Count > 0)
            {
                // Only the first selected stack is compared; an empty stack has no TopCardView,
                // which gives null and skips the hint.
                Card selectedTopCard = _selectedStackViews[0].TopCardView?.Card;

                if (selectedTopCard != null
                    && _game.Matches(touchedCardView.Card, selectedTopCard))
                {
                    Trace.Write(4017086534U, "Match through covered card");

                    // The flag is set before UpdateDisabledCards so the refresh sees it.
                    _disableCoveredCards = true;
                    UpdateDisabledCards();

                    _roundedBoxState = RoundedBoxState.CollectionArea;
                    ArrangeRoundedBox();

                    // Negative y moves up on screen, so the arrow sits 120 above the rounded box
                    // and the hint text 40 above it.
                    PointAtControl(_roundedBox, new Vector2(0, -120));
                    ShowHint(LocalizableString.Localize("MATCHES CAN ONLY INCLUDE UNCOVERED CARDS"), ClearHintCondition.Any, TimeSpan.Zero, VoiceOverKey.None, new Vector2(0, -40));
                }
            }

            // A selection survives only while a hint is being shown.
            if (!_isShowingHint)
            {
                ClearSelection(true);
            }
        }

        /// <summary>
        /// Unlike a touch, any drag on a covered card past the opening deal check is treated as
        /// invalid, with no match test. The selection is not cleared here.
        /// </summary>
        void OnCoveredCardDragged(CardView touchedCardView)
        {
            // Occurs when drag is started on a covered card

            if (touchedCardView is null)
            {
                return;
            }

            if (_game.MoveCount == 0 && _game.HasStock && _game.IsClosed)
            {
                ShowDealHint();
            }
            else
            {
                Trace.Write(3043608445U, "Invalid drag on covered card");

                _disableCoveredCards = true;
                UpdateDisabledCards();

                _roundedBoxState = RoundedBoxState.CollectionArea;
                ArrangeRoundedBox();

                PointAtControl(_roundedBox, new Vector2(0, -120));
                ShowHint(LocalizableString.Localize("MOVE CARDS FROM THE FRONT OF THE STACKS ONLY"), ClearHintCondition.Any, TimeSpan.Zero, VoiceOverKey.None, new Vector2(0, -40));
            }
        }

        /// <summary>
        /// Explains why a drop was rejected. After the filtering returns, reasons are tested in
        /// priority order: no moves left, free-cell target, planter source, wrong suit, then wrong
        /// value.
        /// </summary>
        void OnInvalidDrop(CardStackView fromStackView, CardStackView toStackView)
        {
            // Clear movable outlines
            UpdateMovableCards(false);

            // Dropping back onto the origin stack, or a drop with a missing end, is not reported.
            if (fromStackView is null || toStackView is null || fromStackView == toStackView)
            {
                // No further processing needed
                return;
            }

            // Prevent dragging cards into certain stacks while in the tutorial
            if (_isInTutorial)
            {
                // In the tutorial, explanations appear only once the current journey level index
                // is at least 3 and the active step at least 4; failing either check returns
                // silently.
                int tutorialStep = TutorialSeries.Instance.ActiveStep;

                if (Journey.Main.CurrentLevelIndex < 3 || tutorialStep < 4)
                {
                    return;
                }
            }

            // A detected frenzy is handed to OnFrenzyDetected and suppresses every other message.
            if (FrenzyDetector.Instance.IsFrenzy(_gameTimer.TotalGameTime))
            {
                OnFrenzyDetected();
                return;
            }

            // Either top card is null for an empty stack; the card-based explanations below need
            // both.
            var fromCard = fromStackView.TopCardView?.Card;
            var toCard = toStackView.TopCardView?.Card;

            // When nothing can move, that takes priority over explaining this particular drop.
            if (!_hasMovesAvailable)
            {
                OnNoMovesAvailable();
                return;
            }

            // Both free-cell cases highlight the free cells. Moving from one free cell to another
            // gets the one-card rule and disables stacked cards; any other source is reported as
            // the cells being full.
            if (toStackView.Stack.StackType == CardStackType.Freecell)
            {
                if (fromStackView.Stack.StackType == CardStackType.Freecell)
                {
                    _roundedBoxState = RoundedBoxState.FreeCells;
                    ArrangeRoundedBox();

                    DisableStackedCards();
                    ShowHint(LocalizableString.Localize("FREE CELLS HOLD ONLY ONE CARD EACH"));
                }
                else
                {
                    _roundedBoxState = RoundedBoxState.FreeCells;
                    ArrangeRoundedBox();

                    ShowHint(LocalizableString.Localize("FREE CELLS ARE FULL!"));
                }
            }
            else if (fromCard != null && toCard != null)
            {
                // The planter rule is checked before suit and value. If the suits are equal, the
                // value must have been wrong.
                if (fromCard.IsPlanter)
                {
                    ShowHint(LocalizableString.Localize("PLANTER CARDS CAN ONLY MOVE TO AN EMPTY STACK"));
                }
                else if (fromCard.Suit != toCard.Suit)
                {
                    // The same suit name fills both placeholders, giving a message of the form "X
                    // STACK ON X".
                    string suitName = CardView.GetSuitName(fromCard.Suit);
                    ShowHint(LocalizableString.Formattable($"{suitName} STACK ON {suitName}"));
                }
                else
                {
                    // Names the dragged card's value and the two values returned by
                    // GetFollowingValue and GetPrecedingValue, in that order.
                    string cardName = Card.GetValueName(fromCard.Value);
                    string lowerValueName = Card.GetValueName(fromCard.GetFollowingValue());
                    string higherValueName = Card.GetValueName(fromCard.GetPrecedingValue());

                    ShowHint(LocalizableString.Formattable($"{cardName} STACKS ON {lowerValueName} OR {higherValueName}"));
                }
            }
        }

        /// <summary>
        /// Runs when a game begins. It names the level and starts analytics, resets buttons and the
        /// rounded box, and returns early for tutorials. Otherwise it sets power-up prices, shows
        /// at most one start tip, hides completed cards on resumed games and preloads an ad.
        /// </summary>
        async Task OnGameStarting()
        {
            Trace.Write(405366233U, "OnGameStarting");

            Trace.WriteIf(3165555805U, _game is null);

            // The source is chosen in priority order: journey level, game series, level generator,
            // then free play. For example, journey level 7 gives "journey:level00007", or
            // "tutorial:level7" in the tutorial. Invariant formatting keeps the digits independent
            // of culture.
            if (_journeyLevel != null)
            {
                Trace.Write(2036228024U);

                if (_isInTutorial)
                {
                    LevelName = new LevelName(FormattableString.Invariant($"tutorial:level{_journeyLevel.LevelIndex:0}"));
                }
                else
                {
                    LevelName = new LevelName(FormattableString.Invariant($"journey:level{_journeyLevel.LevelIndex:00000}"));
                }
            }
            else if (_gameSeries != null)
            {
                Trace.Write(2671282384U);

                Trace.WriteIf(4057681668U, _levelInfo is null);
                // Missing level info falls back to 0, giving "<SaveName>:level0".
                int level = _levelInfo?.Level ?? 0;
                LevelName = new LevelName(FormattableString.Invariant($"{_gameSeries.SaveName}:level{level:0}"));
            }
            else if (_levelGenerator != null)
            {
                Trace.Write(90311363U);

                // The seed is zero-padded to seven digits, so seed 42 becomes "level0000042".
                LevelName = new LevelName(FormattableString.Invariant($"{_levelGenerator.SaveName}:level{_game.Seed:0000000}"));
            }
            else
            {
                Trace.Write(1883552325U);

                LevelName = new LevelName(FormattableString.Invariant($"freeplay:level{_game.Seed:0000000}"));
            }

            Trace.Write(424692281U);
            // Analytics starts only after LevelName has been set above.
            AnalyticsManager.Instance.StartLevel(LevelName);

            Journey journey = Journey.Main;
            // -1 marks a non-journey game. It fails the hint button's >= 4 check, matches no level
            // number tested below, and qualifies for interstitial ads at the end.
            int journeyLevelIndex = _journeyLevel?.LevelIndex ?? -1;

            _hintButton.Visible = journeyLevelIndex >= 4;
            _helpButton.Visible = journeyLevelIndex >= Journey.FirstHelpLevelIndex;
            // Hint mode and highlighting are reset before UpdateHintButton so the button reflects
            // the fresh state.
            _hintGenerator.HintMode = HintMode.Play;
            _hintHighlightingEnabled = false;
            UpdateHintButton();

            UpdateMovableCards(true);

            _roundedBoxState = RoundedBoxState.Hidden;
            ArrangeRoundedBox();

            ArrangeTopBar();

            Trace.Write(502646992U);
            // A modal control left set but hidden is detached from the scene.
            if (Scene.ModalControl != null && !Scene.ModalControl.Visible)
            {
                Scene.ModalControl = null;
            }

            // Tutorial games stop here: no power-up pricing, start tips, completed-card hiding or
            // ad loading.
            if (_isInTutorial)
            {
                return;
            }

            // Button 2 is tied to Sink, 3 to Wild and 4 to Collect; level 23 below points at
            // button 2 when suggesting the push power-up.
            _powerUp2Button.IsFree = IsPowerUpFree(PowerUp.Sink);
            _powerUp3Button.IsFree = IsPowerUpFree(PowerUp.Wild);
            _powerUp4Button.IsFree = IsPowerUpFree(PowerUp.Collect);

            Trace.Write(1781190242U);
            // An unproven free-play seed waits for the warning to be dismissed. Because the next
            // branch is an else-if, none of the start tips follow.
            if (_isFreePlay && _seedStatus != SeedStatus.KnownSolvable)
            {
                string message =
                    LocalizableString.Localize("OFF THE RAILS!") + "\r\n" +
                    LocalizableString.Localize("THIS PUZZLE IS NOT KNOWN TO BE SOLVABLE!");

                await ShowInstructionsAsync(message, VoiceOverKey.None,
                    buttonText: LocalizableString.Localize("PROCEED WITH ABANDON!"));
            }
            else if (!_game.HasMadeMoves)
            {
                // Reached only when no moves have been made. A closed stock gets the deal hint;
                // with no stock, _showObjectiveOnDeal is cleared so OnDealComplete never shows the
                // objective.
                if (_game.HasStock)
                {
                    if (_game.IsClosed)
                    {
                        ShowDealHint();
                    }
                }
                else
                {
                    _showObjectiveOnDeal = false;
                }

                // At most one tip is shown, and order decides which. Specific journey levels come
                // first, then double deck, match size, and finally the generic hint-button tip.
                // For example, level 24 in a match-4 game shows the multiple-suits panel, not the
                // match-4 one.
                if (journeyLevelIndex == 4)
                {
                    PointAtControl(_hintButton, new Vector2(0, 50));
                    ShowHint(LocalizableString.Localize("TRY THE HINT BUTTON!"), ClearHintCondition.Any, minimumDuration: TimeSpan.FromSeconds(1));
                    // Marks the hint-button tip as shown and resets the collect-match flag so that
                    // hint can appear again.
                    HintFlags.HasShownHintButtonHint.Value = true;
                    HintFlags.HasShowCollectMatchHint.Value = false;
                }
                else if (journeyLevelIndex == 5)
                {
                    // The hint button is expanded before pointing, and the arrow gets an extra
                    // offset for it.
                    ExpandHintButton();
                    PointAtControl(_hintButton, new Vector2(0, 35), new Vector2(50, 0));
                    ShowHint(LocalizableString.Localize("THE AUTOPLAY BUTTON UNCOVERS THE NEXT MATCH.") + "\r\n" +
                        LocalizableString.Localize("TRY IT NOW!"),
                        ClearHintCondition.Any, minimumDuration: TimeSpan.FromSeconds(1));
                    HintFlags.HasShownHintAutoplayButtonHint.Value = true;
                    HintFlags.HasShownRewindHint.Value = false;
                    HintFlags.HasShownRewindRedoHint.Value = false;
                }
                else if (journeyLevelIndex == 6)
                {
                    PointAtControl(_helpButton, new Vector2(0, -25));
                    ShowHint(LocalizableString.Localize("TRY THE HELP BUTTON!"), ClearHintCondition.Any, minimumDuration: TimeSpan.FromSeconds(1));
                    HintFlags.HasShownHelpButtonHint.Value = false;
                    HintFlags.HasShownRewindHint.Value = false;
                    HintFlags.HasShownRewindRedoHint.Value = false;
                }
                else if (journeyLevelIndex == 7)
                {
                    // The finger pointer targets stack 0, and its tap animation starts 0.25
                    // seconds later on the game timer.
                    _tapOnStackIndex = 0;
                    ArrangeFingerPointer(_cardSize);
                    _gameTimer.DelaySeconds(0.25, () =>
                    {
                        _fingerSprite.StartTapAnimation();
                        _fingerSprite.IsVisible = true;
                    });
                    ShowHint(LocalizableString.Localize("TAP ONCE ON A CARD TO REVEAL THE MATCHING CARDS.") + "\r\n" +
                        LocalizableString.Localize("TRY IT NOW!"),
                        ClearHintCondition.Any, minimumDuration: TimeSpan.FromSeconds(1));
                    HintFlags.HasShownCoinHint.Value = false;
                    HintFlags.HasShownCollectCoinHint.Value = false;
                }
                else if (journeyLevelIndex == 11)
                {
                    // Level 11 only resets a flag; OnDealComplete also clears hints after every
                    // deal on level 11.
                    HintFlags.HasShownHalfDealHint.Value = false;
                }
                else if (journeyLevelIndex == 17)
                {
                    ShowHint(LocalizableString.Localize("CLEAR THE BLOCKERS TO COLLECT THE MATCHES!"));
                }
                else if (journeyLevelIndex == 14)
                {
                    // This hint stays until a move completes rather than on any input.
                    ShowHint(LocalizableString.Localize("HIDDEN DEAL!") + "\r\n" +
                        LocalizableString.Localize("MOVE CARDS TO REVEAL THE CARDS UNDERNEATH"),
                        clearHintCondition: ClearHintCondition.MoveCompleted);
                }
                else if (journeyLevelIndex == 10)
                {
                    HintFlags.HasShownTwylaHint.Value = false;
                    // The message takes its names from the two collectible themes, and the hint
                    // stays for at least three seconds.
                    CollectibleTheme twylaTheme = Theme.CollectibleThemes[CollectibleId.MagicBear];
                    CollectibleTheme tutuTheme = Theme.CollectibleThemes[CollectibleId.TutuPig];

                    ShowHint(LocalizableString.Localize("OH NO!") + "\r\n" +
                        LocalizableString.Formattable($"{twylaTheme.Name} CAN'T FIND HIS FRIEND {tutuTheme.Name} ANYWHERE! CAN YOU FIND HER?"),
                        clearHintCondition: ClearHintCondition.Any, minimumDuration: TimeSpan.FromSeconds(3));
                }
                else if (journeyLevelIndex == 24)
                {
                    ShowInstructions(
                        LocalizableString.Localize("MULTIPLE SUITS!") + "\r\n" +
                        LocalizableString.Localize("KEEP MATCHING CARDS WITH THE SAME VALUE, BUT SUITS MUST MATCH TO STACK THEM"),
                        LocalizableString.Localize("GOT IT"));
                }
                else if (journeyLevelIndex == 21)
                {
                    // Levels 21 and 22 use Manual hints, which OnDealComplete clears after the
                    // next deal; level 23 uses Any.
                    HintFlags.HasShownCollectPowerUpHint.Value = false;
                    PointAtControl(_powerUp4Button, new Vector2(0, -50));
                    ShowHint(LocalizableString.Localize("TRY THE COLLECT POWERUP!"), ClearHintCondition.Manual);
                }
                else if (journeyLevelIndex == 22)
                {
                    HintFlags.HasShownWildPowerUpHint.Value = false;
                    PointAtControl(_powerUp3Button, new Vector2(0, -50));
                    ShowHint(LocalizableString.Localize("TRY THE WILD POWERUP!"), ClearHintCondition.Manual);
                }
                else if (journeyLevelIndex == 23)
                {
                    HintFlags.HasShownSinkPowerUpHint.Value = false;
                    PointAtControl(_powerUp2Button, new Vector2(0, -50));
                    ShowHint(LocalizableString.Localize("TRY THE PUSH POWERUP!"), ClearHintCondition.Any);
                }
                else if (journeyLevelIndex == 26)
                {
                    ShowInstructions(
                        LocalizableString.Localize("HOT TIP!") + "\r\n" +
                        LocalizableString.Localize("IF YOU CAN'T FIND A MATCH, TRY GETTING AS MANY STACKS IN ORDER AS YOU CAN FIRST"),
                        LocalizableString.Localize("GOOD TO KNOW!"));
                }
                else if (journeyLevelIndex == 30)
                {
                    ShowInstructions(
                        LocalizableString.Localize("DID YOU KNOW?") + "\r\n" +
                        LocalizableString.Localize("STACKS CAN WRAP, SO YOU CAN STACK A ON K OR VICE-VERSA"),
                        LocalizableString.Localize("GOT IT"));
                }
                else if (journeyLevelIndex == 33)
                {
                    ShowInstructions(
                        LocalizableString.Localize("HOT TIP!") + "\r\n" +
                        LocalizableString.Localize("TAP AND HOLD TO HIGHLIGHT CARDS STACKED IN ORDER"),
                        LocalizableString.Localize("GOT IT"));
                }
                else if (journeyLevelIndex == 39)
                {
                    ShowInstructions(
                        LocalizableString.Localize("HOT TIP!") + "\r\n" +
                        LocalizableString.Localize("TAP AND HOLD, THEN DRAG TO QUICKLY REVERSE A STACK OF CARDS"),
                        LocalizableString.Localize("GOT IT"));
                }
                else if (journeyLevelIndex == 45)
                {
                    ShowInstructions(
                        LocalizableString.Localize("BELIEVE IT OR NOT!") + "\r\n" +
                        LocalizableString.Localize("EVERY GAME IS WINNABLE WITHOUT POWERUPS."),
                        LocalizableString.Localize("BELIEVE IT"));
                }
                else if (journeyLevelIndex == 49)
                {
                    ShowInstructions(
                        LocalizableString.Localize("HOT TIP!") + "\r\n" +
                        LocalizableString.Localize("TAP AND HOLD, THEN TAP ANOTHER STACK TO MOVE ONE CARD AT A TIME"),
                        LocalizableString.Localize("GOT IT"));
                }
                else if (_game.DeckCount == 26)
                {
                    // HintFlags values are read directly as booleans and written through Value.
                    // The double-deck flag is set before the panel is shown, so it is recorded
                    // even though the call does not wait.
                    if (!HintFlags.HasShownDoubleDeckHint)
                    {
                        HintFlags.HasShownDoubleDeckHint.Value = true;

                        ShowInstructions(
                            LocalizableString.Localize("DOUBLE DECK!") + "\r\n" +
                            LocalizableString.Formattable($"COLLECT TWO OF EACH {_game.MatchSize}-OF-A-KIND MATCH"),
                            LocalizableString.Localize("GOT IT"));
                    }
                }
                else if (_game.MatchSize == 4)
                {
                    if (!HintFlags.HasShownMatch4Hint)
                    {
                        ShowInstructions(
                            LocalizableString.Localize("MATCH 4!") + "\r\n" +
                            LocalizableString.Localize("COLLECT FOUR OF EACH CARD VALUE"),
                            LocalizableString.Localize("GOT IT"));

                        HintFlags.HasShownMatch4Hint.Value = true;
                    }
                }
                else if (_game.MatchSize == 2)
                {
                    if (!HintFlags.HasShownMatch2Hint)
                    {
                        ShowInstructions(
                            LocalizableString.Localize("MATCH 2!") + "\r\n" +
                            LocalizableString.Localize("COLLECT TWO OF EACH CARD VALUE"),
                            LocalizableString.Localize("GOT IT"));

                        HintFlags.HasShownMatch2Hint.Value = true;
                    }
                }
                else if (journeyLevelIndex >= 4 &&
                    !HintFlags.HasShownHintButtonHint && journey.CanUseItem(PowerUp.Hint, true))
                {
                    PointAtControl(_hintButton, new Vector2(0, 50));
                    await ShowInstructionsAsync(LocalizableString.Localize("TRY A HINT IF YOU GET STUCK!"), VoiceOverKey.None,
                        buttonText: LocalizableString.Localize("GOT IT"),
                        blurBackground: false, clearHintCondition: ClearHintCondition.Manual);
                    ClearHints();
                    HintFlags.HasShownHintButtonHint.Value = true;
                }
            }

            Trace.Write(3370461610U);
            // For a resumed game, cards already in the completed stack are hidden.
            if (_game.HasMadeMoves)
            {
                foreach (Card card in _game.Board.CompletedStack.Cards)
                {
                    card.View.IsVisible = false;
                }
            }

            // Movable outlines and the highlighter are cleared once the start tips are done.
            UpdateMovableCards(false);

            _highlighterCardView = null;
            UpdateHighlighter();

            // Daily challenge level 3 preloads a rewarded ad. Otherwise non-journey games, or
            // journey levels from FirstAdLevelIndex on, preload an interstitial, so other
            // daily-challenge levels get an interstitial through index -1.
            if (_gameSeries is DailyChallenge dailyChallenge && _levelInfo != null && _levelInfo.Level == 3)
            {
                // Load rewarded ad in the background ready to show in the results screen
                AdManager.Instance.LoadRewardedAd();
            }
            else if (journeyLevelIndex == -1 || journeyLevelIndex >= Journey.FirstAdLevelIndex)
            {
                AdManager.Instance.LoadInterstitialAd();
            }
        }

        void OnMatchComplete()
        {
        }

        /// <summary>
        /// Skipped in the tutorial. After the first deal the objective is shown once. Otherwise
        /// Manual hints, or any hint on journey level 11, are cleared and the condition is reset to
        /// Any. The level here comes from Journey.Main, not _journeyLevel.
        /// </summary>
        void OnDealComplete()
        {
            if (_isInTutorial)
            {
                return;
            }

            if (_showObjectiveOnDeal)
            {
                ShowObjectiveHint();
                _showObjectiveOnDeal = false;
            }
            else if (_clearHintCondition == ClearHintCondition.Manual ||
                Journey.Main.CurrentLevelIndex == 11)
            {
                ClearHints(ClearHintCondition.Any);
                _clearHintCondition = ClearHintCondition.Any;
            }
        }

        /// <summary>
        /// Called from OnInvalidDrop when nothing can move. It picks one response, then flashes the
        /// power-up or undo buttons and counts how often the player has been stuck.
        /// </summary>
        async void OnNoMovesAvailable()
        {
            if (_stockStackView.Stack.Count > 0)
            {
                ClearHints(ClearHintCondition.Any);
                // -50 - 20 places the arrow 70 above the stock.
                PointAtSprite(_stockStackView, new Vector2(0, -50 - 20));
                ClearHintAfter(ClearHintCondition.Any);
            }
            else if (_isFreePlay && _stuckCount == 0)
            {
                // Only choosing New Game skips the level and returns early. Any other answer falls
                // through, so _stuckCount becomes 1 and this dialog is not offered again.
                if (await ShowInstructionsAsync(LocalizableString.Localize("NO MORE MOVES!"), VoiceOverKey.None, null, true, buttonText: LocalizableString.Localize("NEW GAME"), blurBackground: false) == InstructionsView.ButtonId.Ok)
                {
                    SkipLevel();
                    return;
                }
            }
            else if (AdvancedPowerupsEnabled)
            {
                // The first time, the hint adds advice about power-ups and undo; later it only
                // says no more moves.
                if (!HintFlags.HasShownPowerupHint)
                {
                    HintFlags.HasShownPowerupHint.Value = true;
                    ShowHint(LocalizableString.Localize("NO MORE MOVES!") + "\r\n" +
                        LocalizableString.Localize("USE A POWERUP OR UNDO"));
                }
                else
                {
                    ShowHint(LocalizableString.Localize("NO MORE MOVES!"));
                }
            }
            else if (!HintFlags.HasShownUndoHint)
            {
                HintFlags.HasShownUndoHint.Value = true;

                // The arrow targets the first visible of power-up 1, then the alternate undo
                // button when the main one is hidden, otherwise the main undo button.
                if (_powerUp1Button.Visible)
                {
                    PointAtControl(_powerUp1Button, new Vector2(30, -30));
                }
                else if (_undoAltButton.Visible && !_undoButton.Visible)
                {
                    PointAtControl(_undoAltButton, new Vector2(30, -30));
                }
                else
                {
                    PointAtControl(_undoButton, new Vector2(30, -30));
                }

                ClearHintAfter(ClearHintCondition.Any);
                ShowHint(LocalizableString.Localize("USE THE UNDO BUTTON WHEN THERE AREN'T ANY MORE MOVES"));
            }
            else
            {
                ShowHint(LocalizableString.Localize("NO MORE MOVES!"));
            }

            // EnablePowerups here is a separate flag from AdvancedPowerupsEnabled above. When it
            // is off, both undo buttons flash.
            if (EnablePowerups)
            {
                FlashPowerUpButtons(true);
            }
            else
            {
                _undoButton.Flash();
                _undoAltButton.Flash();
            }

            // Counted after every response, so the 5th and 10th stuck events show the stuck hint;
            // later counts show none.
            ++_stuckCount;
            if (_stuckCount == 5 || _stuckCount == 10)
            {
                ShowStuckHint(true);
            }
        }
        #endregion
    }
}
