/*
 * Card interaction for PlayView. Selection is kept in _selectedStackViews and _expandedStackViews.
 * Deals, moves and matches go to _game as a CardMove, and only a move the game accepts goes on to
 * its sound and OnMoveCompleted, which clears hints, refreshes the redo button and the movable
 * cards, and checks for game over. The IsMovable and IsEnabled flags of the cards are recomputed
 * from the board, and the input handlers refresh them while no tutorial runs.
 */
using System;
using System.Collections.Generic;
using NorreTo.Game;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The card interaction: selection, matches, moves and deals.
    /// </summary>
    public sealed partial class PlayView : Control
    {
        #region Selection

        /// <summary>
        /// False when either view is null or face down; only then is the game's own matching rule
        /// asked.
        /// </summary>
        private bool Matches(CardView cardView, CardView otherCardView)
        {
            return (cardView != null) && (otherCardView != null) && !cardView.IsFaceDown && !otherCardView.IsFaceDown
                && _game.Matches(cardView.Card, otherCardView.Card);
        }

        /// <summary>
        /// The stack is listed even when it is empty; only a stack with a top card gets a selected
        /// card.
        /// </summary>
        private void AddSelection(CardStackView stackView)
        {
            var topCardView = stackView.TopCardView;
            if (topCardView != null)
            {
                topCardView.IsSelected = true;
            }

            _selectedStackViews.Add(stackView);
        }

        /// <summary>
        /// Replaces the whole selection with this one stack. The stack must have a top card,
        /// because TopCardView is used without a null check; while dragging, the top card is left
        /// unselected.
        /// </summary>
        private void SelectStack(CardStackView stackView, bool isDragging = false)
        {
            // A locked stack keeps its selection while its cards are moved one by one
            _selectedStackViews.Clear();
            AddSelection(stackView);
            stackView.TopCardView.IsSelected = !isDragging;
        }

        /// <summary>
        /// Unselects the top cards of the selected stacks, stops the expanded stacks from
        /// vibrating, empties both lists, drops the locked stack and hides the move indicators.
        /// With immediateReset, every card view in the batch is unselected, not only the current
        /// tops.
        /// </summary>
        private void ClearSelection(bool immediateReset = false)
        {
            foreach (var stackView in _selectedStackViews)
            {
                var topCardView = stackView.TopCardView;
                if (topCardView != null)
                {
                    topCardView.IsSelected = false;
                }
            }

            foreach (var stackView in _expandedStackViews)
            {
                stackView.TopCardView?.Vibrate(false);
            }

            _selectedStackViews.Clear();
            _expandedStackViews.Clear();
            _selectionInfo.LockedStack = null;

            if (_moveIndicatorViews != null)
            {
                foreach (var moveIndicator in _moveIndicatorViews)
                {
                    moveIndicator.IsVisible = false;
                }
            }

            if (immediateReset)
            {
                foreach (var cardView in _cardSpriteBatch)
                {
                    cardView.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Walks the cards in the order CardViews gives them and stops at the first face-down card
        /// or at the first card that MoveRule.CanBuild rejects under the card before it. It only
        /// sets IsHighlighted and never clears it.
        /// </summary>
        private void HighlightSequence(CardStackView stackView)
        {
            // Highlight the cards stacked in order from the top of the stack
            CardView upperCardView = null;
            foreach (var cardView in stackView.CardViews)
            {
                if (cardView.IsFaceDown || ((upperCardView != null) && !MoveRule.CanBuild(upperCardView.Card, cardView.Card)))
                {
                    break;
                }

                cardView.IsHighlighted = true;
                upperCardView = cardView;
            }
        }

        #endregion

        #region Moves

        /// <summary>
        /// Deals the smaller of the playing stack count and the stock count: with 7 playing stacks
        /// and 3 stock cards, cardCount is 3. An empty stock does nothing.
        /// </summary>
        private void Deal()
        {
            var stock = _game.Board.StockStack;
            var cardCount = Math.Min(_game.Board.PlayingStacks.Length, stock.Count);
            if (cardCount == 0)
            {
                return;
            }

            ClearSelection(true);

            // The starts are spread over less than 50 ms: with 5 cards they begin 10 ms apart, at
            // 0, 10, 20, 30 and 40 ms.
            double delayMs = 50.0 / cardCount;
            for (int i = 0; i < cardCount; i++)
            {
                // Animations are picked from the stock's end while the cards are still in it,
                // before _game.Move changes the stock.
                stock.GetAt(stock.Count - i - 1).View.StartDeal(true, TimeSpan.FromMilliseconds(delayMs * i), TimeSpan.FromMilliseconds(100));
            }

            if (_game.Move(CardMove.Deal(cardCount)))
            {
                SoundService.Instance.Play(Theme.CardDropSound);
                OnDealComplete();
                OnMoveCompleted();
            }
        }

        /// <summary>
        /// Returns whether the game accepted the move. A rejected move plays no sound and skips
        /// OnMoveCompleted.
        /// </summary>
        private bool Move(List<CardStackView> fromStackViews, CardStackView toStackView, bool playSound = true)
        {
            var sources = new List<CardStack>(fromStackViews.Count);
            foreach (var stackView in fromStackViews)
            {
                sources.Add(stackView.Stack);
            }

            // Cleared before the move, while the selected stacks' top card views are still the
            // ones that were selected.
            ClearSelection();

            if (!_game.Move(CardMove.Move(sources, toStackView.Stack)))
            {
                return false;
            }

            if (playSound)
            {
                SoundService.Instance.Play(Theme.CardDropSound);
            }

            OnMoveCompleted();
            return true;
        }

        /// <summary>
        /// Top card views are captured before the selection is cleared and the move is made, so
        /// AnimateMatches still gets the matched cards.
        /// </summary>
        private void MatchSelection()
        {
            var sources = new List<CardStack>(_selectedStackViews.Count);
            var cardViews = new List<CardView>(_selectedStackViews.Count);
            foreach (var stackView in _selectedStackViews)
            {
                sources.Add(stackView.Stack);
                cardViews.Add(stackView.TopCardView);
            }

            ClearSelection();

            // A selection of any size other than MatchSize is only cleared; the move is not tried.
            if ((sources.Count == _game.MatchSize) && _game.Move(CardMove.Move(sources, _game.Board.CompletedStack)))
            {
                AnimateMatches(cardViews);
                OnMoveCompleted();
            }
        }

        /// <summary>
        /// A Match move yields the top card of each source. CollectCards yields every card in each
        /// distinct source stack whose value equals that of the card at SourceIndexes[0] in
        /// Sources[0]. Any other move type yields an empty list.
        /// </summary>
        private List<CardView> GetMatches(CardMove move)
        {
            // The cards that the move collects, read before it is made
            var cardViews = new List<CardView>();
            if (move.MoveType == CardMoveType.Match)
            {
                foreach (var source in move.Sources)
                {
                    cardViews.Add(source.TopCard.View);
                }
            }
            else if (move.MoveType == CardMoveType.CollectCards)
            {
                var value = move.Sources[0].GetAt(move.SourceIndexes[0]).Value;
                // The HashSet keeps a stack that appears twice in Sources from adding its cards
                // twice.
                foreach (var stack in new HashSet<CardStack>(move.Sources))
                {
                    foreach (var card in stack.Cards)
                    {
                        if (card.Value == value)
                        {
                            cardViews.Add(card.View);
                        }
                    }
                }
            }

            return cardViews;
        }

        private void AnimateMatches(List<CardView> cardViews)
        {
            // With nothing matched there is no sound and no goal update.
            if (cardViews.Count == 0)
            {
                return;
            }

            SoundService.Instance.Play(Theme.MatchSound);

            var goalPosition = _goalView.Position - new Vector2(_cardSize.Width / 2, 0);
            foreach (var cardView in cardViews)
            {
                cardView.IsSelected = false;
                cardView.Vibrate(false);

                var collectibleTheme = cardView.CollectibleTheme;
                if (collectibleTheme != null)
                {
                    CollectCollectible(collectibleTheme);
                    PlayShatterSound();
                    FlyCollectibleTo(cardView, collectibleTheme);
                }
                else
                {
                    cardView.FlyTo(goalPosition, 1.0);
                    // Each delayed star uses its own card's color, because foreach gives every
                    // pass its own cardView. The 450 ms delay matches the goal count delay below.
                    _gameTimer.DelayMilliseconds(450, () =>
                    {
                        _cardParticleEmitter.TriggerStarEffect(_goalView.Position + new Vector2(20, 50), cardView.Color);
                    });
                }
            }

            // Read after the move, so the count already reflects it.
            _goalView.QueueGoalCount(_game.MatchesRemainingCount, TimeSpan.FromMilliseconds(450));
            EnsureAnimationEndTime(TimeSpan.FromMilliseconds(600));
        }

        /// <summary>
        /// A coin gives one coin and one queued team point, then returns before the power-up step.
        /// Sink, Wildcard, Collect and Hint each give one of their power-up and update its button.
        /// Any other id gives nothing.
        /// </summary>
        private void CollectCollectible(CollectibleTheme collectibleTheme)
        {
            PowerUp powerUp = null;
            switch (collectibleTheme.CollectibleId)
            {
                case CollectibleId.Coin:
                    SoundService.Instance.Play(Theme.CollectCoinSound);
                    Journey.Main.CollectReward(Reward.CreateCoinReward(1));
                    EventManager.Instance.QueueTeamPoints(1);
                    return;
                case CollectibleId.Sink:
                    powerUp = PowerUp.Sink;
                    break;
                case CollectibleId.Wildcard:
                    powerUp = PowerUp.Wild;
                    break;
                case CollectibleId.Collect:
                    powerUp = PowerUp.Collect;
                    break;
                case CollectibleId.Hint:
                    powerUp = PowerUp.Hint;
                    break;
            }

            if (powerUp != null)
            {
                SoundService.Instance.Play(Theme.CollectItemSound);
                Journey.Main.CollectReward(Reward.CreatePowerUpReward(powerUp, 1));
                UpdatePowerUpButtonCount(powerUp);
            }
        }

        private void UnlockCollectible(CollectibleTheme collectibleTheme)
        {
            collectibleTheme.IsUnlocked = true;
        }

        /// <summary>
        /// Once playback finishes, the redo button is refreshed and a completed game goes to
        /// OnGameOver; hints and movable cards are not refreshed here.
        /// </summary>
        private async System.Threading.Tasks.Task PlaybackMoves(IEnumerable<CardMove> moves, double speedMultiplier)
        {
            await StartPlaybackAsync(moves, speedMultiplier);

            UpdateRedoButtonState();
            if (_game.IsComplete)
            {
                OnGameOver();
            }
        }

        private void OnMoveCompleted()
        {
            // Only hints set to clear on the next move are cleared; other conditions keep them.
            if (_clearHintCondition == ClearHintCondition.MoveCompleted)
            {
                ClearHints(ClearHintCondition.Any);
            }

            UpdateRedoButtonState();
            // May raise OnNoMovesAvailable, which it skips for a completed game; OnGameOver
            // handles that case next.
            UpdateMovableCards(false);

            if (_game.IsComplete)
            {
                OnGameOver();
            }
        }

        #endregion

        #region Card state

        /// <summary>
        /// _hasMovesAvailable turns true on the first move enumerated. Enumeration stops at the
        /// first Match move, which becomes _availableMatchMove; when there is no match, every move
        /// is enumerated and _availableMatchMove stays null.
        /// </summary>
        private void UpdateMovableCards(bool selectFreeCells)
        {
            // Find whether any move is left, and the first match
            var hadMovesAvailable = _hasMovesAvailable;
            _hasMovesAvailable = false;
            _availableMatchMove = null;
            foreach (var move in _game.EnumerateUniqueMoves())
            {
                _hasMovesAvailable = true;
                if (move.MoveType == CardMoveType.Match)
                {
                    _availableMatchMove = move;
                    break;
                }
            }

            // When asked, only the top cards that can move somewhere stay bright
            foreach (var stack in _game.Board.ActiveStacks)
            {
                foreach (var card in stack.Cards)
                {
                    // Blockers are never movable. With selectFreeCells, a non-blocker stays
                    // movable only if it is its stack's top card and _game.CanMove allows its
                    // stack onto at least one active stack.
                    var isMovable = !card.IsBlocker;
                    if (selectFreeCells && isMovable)
                    {
                        isMovable = false;
                        if (card == stack.TopCard)
                        {
                            foreach (var toStack in _game.Board.ActiveStacks)
                            {
                                isMovable |= _game.CanMove(stack, toStack);
                            }
                        }
                    }

                    card.View.IsMovable = isMovable;
                }
            }

            // Fires only when the board goes from having moves to having none, so repeated updates
            // with no moves raise it once. It does not fire for a completed game or during the
            // tutorial.
            if (hadMovesAvailable && !_hasMovesAvailable && !_game.IsComplete && !_isInTutorial)
            {
                OnNoMovesAvailable();
            }
        }

        private void UpdateDisabledCards()
        {
            if (_game == null)
            {
                return;
            }

            // Index counts positions in AllCards. With _enabledCardIndex 2 and no value filter,
            // only the third card stays enabled; a value filter alone enables every card of that
            // value.
            var index = 0;
            _hasDisabledCards = false;
            foreach (var card in _game.Board.AllCards)
            {
                card.View.IsEnabled = ((_enabledCardIndex == null) || (_enabledCardIndex == index))
                    && ((_enabledCardValue == null) || (card.Value == _enabledCardValue));
                index++;
            }

            // The covered-card and free-cell rules apply only to active stacks, and
            // _hasDisabledCards is set only from their cards.
            foreach (var stack in _game.Board.ActiveStacks)
            {
                foreach (var card in stack.Cards)
                {
                    if ((_disableCoveredCards && (card != stack.TopCard))
                        || (_disableFreeCells && (stack.StackType == CardStackType.Freecell)))
                    {
                        card.View.IsEnabled = false;
                    }

                    _hasDisabledCards |= !card.View.IsEnabled;
                }
            }
        }

        private void DisableAllCards()
        {
            foreach (var cardView in _cardSpriteBatch)
            {
                cardView.IsEnabled = false;
            }

            _hasDisabledCards = true;
        }

        private void DisableStackedCards()
        {
            // Leaves only the free cells to touch
            foreach (var stackView in _playStackViews)
            {
                foreach (var cardView in stackView.CardViews)
                {
                    cardView.IsEnabled = false;
                }
            }

            _hasDisabledCards = true;
        }

        #endregion

        #region Input

        private void OnCardTapped(SelectionInfo selectionInfo)
        {
            // The tip to tap a card is done once a card was tapped
            if (!_isInTutorial && (_tapOnStackIndex != null))
            {
                _tapOnStackIndex = null;
                _fingerSprite.StopAnimation();
                _fingerSprite.IsVisible = false;
            }
        }

        private void OnCardDragged(SelectionInfo selectionInfo)
        {
            // During the tutorial, dragging leaves the movable cards and the highlighter as they
            // are.
            if (!_isInTutorial)
            {
                UpdateMovableCards(false);
                UpdateHighlighter();
            }
        }

        #endregion
    }

    /// <summary>
    /// The side of the round undo button, as kept in <see cref="Settings.UndoButton"/>.
    /// </summary>
    public static class UndoButton
    {
        public const int Primary = 0;
        public const int Secondary = 1;
    }
}
