using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using MatchSolitaire.Model;

namespace MatchSolitaire.View
{
    /// <summary>
    ///  The user-interface control for a card stack in the Match Solitaire game.  This is the class that is responsible
    ///  for rendering the card stacks in the game.  It can render any kind of card stack (Foundation, Reserve, Tableau,
    ///  or Stock; there's no special logic for each type of stack because each type of stack can be rendered largely in
    ///  the same manner.
    /// </summary>
    /// <remarks>
    ///  If there were going to be any major differences between stack types it might make sense to use polymorphism to
    ///  support multiple types of UI elements that have some commonality.  The exact differences had not yet been
    ///  identified, however, so just a single type of control to handle all stack types was implemented at this time.
    /// </remarks>
    public sealed class CardStackView : Sprite
    {
        readonly CardStack _cardStack;

        /// <summary>
        /// Static, so the value is shared by every stack view. It is read when a move starts, so
        /// changing it affects only later moves.
        /// </summary>
        private static TimeSpan CardAnimationDuration = TimeSpan.FromMilliseconds(250);

        /// <summary>
        ///  Constructor that takes a card stack (a model that is separate from the UI) as a parameter.  This allows us
        ///  to separate the user interface from the logic that controls the behavior of the elements and also lets us
        ///  detect changes to the card stack and then apply whatever logic is needed to the user interface versions of
        ///  it (e.g. animations when cards are added or removed, and flipped over initially when the game starts).
        /// </summary>
        /// <param name="cardStack">Card stack that will be rendered by the UI control.</param>
        public CardStackView(CardStack cardStack)
        {
            // Enforce required dependency on an actual card stack that we can interrogate during rendering.
            if (cardStack == null)
                throw new ArgumentNullException("cardStack");

            // Save off the parameter so that we can use it when performing update and draw operations.
            _cardStack = cardStack;
        }

        /// <summary>
        ///  Allows adjusting the duration of animations when cards are moved from one stack to another.
        /// </summary>
        /// <param name="duration"></param>
        static public void SetCardAnimationDuration(TimeSpan duration)
        {
            CardAnimationDuration = duration;
        }

        /// <summary>
        ///  Resets the duration of the card animation to the default amount of 250ms.
        /// </summary>
        static public void ResetCardAnimationDuration()
        {
            // Keep this in step with the initial value of CardAnimationDuration.
            CardAnimationDuration = TimeSpan.FromMilliseconds(250.0);
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        /// <summary>
        ///  Bounds of the control in pixel coordinates.
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                // Position is truncated to whole pixels.
                return new Rectangle(
                (int)Position.X,
                (int)Position.Y,
                Size.Width,
                Size.Height);
            }
        }

        /// <summary>
        ///  Exposes the underlying card stack model.
        /// </summary>
        public CardStack Stack
        {
            get { return _cardStack; }
        }

        /// <summary>
        ///  Gets the UI card view of the top card of the stack or null if the stack is empty.
        /// </summary>
        public CardView TopCardView
        {
            // Null when the stack is empty.
            get { return _cardStack.TopCard?.View; }
        }

        /// <summary>
        ///  Gets the view of each card in the stack in order from top-most to bottom-most.
        /// </summary>
        public IEnumerable<CardView> CardViews
        {
            get
            {
                foreach (Card card in _cardStack.EnumerateCardsTopDown())
                    yield return card.View;
            }
        }

        /// <summary>
        ///  Updates sizes of card stacks and cards within those stacks, which include the animations that occur when
        ///  dealing out new cards.
        /// </summary>
        /// <param name="gameTime">Timing information for the update.</param>
        protected override void Update(GameTime gameTime)
        {
            // With an empty stack both stay 0, so the layout below uses a zero card size.
            int cardHeight = 0;
            int cardWidth = 0;

            // Retrieve the height and width of a card to use during the layout calculations below.
            if (_cardStack.Count > 0)
            {
                cardHeight = _cardStack.TopCard.View.Size.Height;
                cardWidth = _cardStack.TopCard.View.Size.Width;
            }

            float deal_y;
            float deal_x;
            float deal_spacing;

            if (Stack.StackType == CardStackType.Stock)
            {
                int dealsRemaining = _cardStack.GetDealsRemaining();

                if (dealsRemaining > 0)
                {
                    // Spreads the deal groups across the width, capped at 10 pixels. Width 300,
                    // card 100 and 5 deals give 200 / 4 = 50, which is capped to 10.
                    deal_spacing = (float)(Size.Width - cardWidth) / (float)(dealsRemaining - 1);

                    if (deal_spacing > 10)
                        deal_spacing = 10;

                    deal_y = 0;
                    // Centers the group: with the numbers above, X + 150 - (10 * 4 + 100) / 2 = X
                    // + 80.
                    deal_x = Position.X + Size.Width / 2 - (deal_spacing * (dealsRemaining - 1) + cardWidth) / 2.0f;
                }
                else
                {
                    deal_y = Position.Y;
                    deal_x = Position.X;
                    deal_spacing = 0f;
                }
            }
            else
            {
                if (_cardStack.Count > 1)
                {
                    // Fans the cards to fill the height, capped at a fraction of the card height.
                    // Height 500, card 140 and 7 cards give 360 / 6 = 60; a factor of 0.25 would
                    // cap this at 35.
                    deal_spacing = (float)(Size.Height - cardHeight) / (float)(_cardStack.Count - 1);
                    float maxSpacing = cardHeight * LayoutMetrics.Current.MaximumCardStackSpacing;

                    if (deal_spacing > maxSpacing)
                        deal_spacing = maxSpacing;

                    // Aligns the last card's bottom edge with the stack's bottom: Y + 500 - 35 * 6
                    // - 140 = Y + 150.
                    deal_y = Position.Y + Size.Height - deal_spacing * (_cardStack.Count - 1) - cardHeight;
                    deal_x = Position.X;
                }
                else
                {
                    deal_y = Position.Y + Size.Height - cardHeight;
                    deal_x = Position.X;
                    deal_spacing = 0;
                }
            }

            // cardIndex counts laid-out cards, dealIndex counts cards within the current deal, and
            // dealsRemaining_1 is the deal-group slot in the stock. Skipped cards advance none of
            // them.
            int cardIndex = 0, dealIndex = 0, dealsRemaining_1 = 0;

            foreach (Card card in _cardStack.Cards)
            {
                // Falling cards are left alone and take no slot, so later cards close the gap.
                if (card.View.IsFalling)
                    continue;

                if (card.View.IsDragging)
                {
                    card.View.ShowShadow = true;

                    continue;
                }

                // Checked after dragging, so a dragged card still gets its shadow while the stack
                // is hidden.
                if (!IsVisible)
                    continue;

                Vector2 deal_position;

                if (Stack.StackType == CardStackType.Completed)
                {
                    // Completed stacks pile every card at one spot.
                    deal_position = Position;
                    card.View.ShowShadow = true;
                }
                else if (Stack.StackType == CardStackType.Stock)
                {
                    // Cards in the same deal group share an X position and overlap.
                    deal_position = new Vector2(deal_x + dealsRemaining_1 * deal_spacing, Position.Y);
                    card.View.ShowShadow = false;
                }
                else
                {
                    deal_position = new Vector2(Position.X, deal_y + cardIndex * deal_spacing);
                    card.View.ShowShadow = true;
                }

                // Only a changed target starts a move; otherwise the animation would restart on
                // every update.
                if (card.View.Position != deal_position)
                {
                    // Only a horizontal change raises the card. It stays locked above its
                    // neighbours until the completion callback unlocks it.
                    if (card.View.Position.X != deal_position.X)
                    {
                        card.View.SortOrder = cardIndex + 200; // Move to top when transitioning to new stack.
                        card.View.IsSortOrderLocked = true;
                    }

                    IEasingFunction animEase = null;
                    TimeSpan animDelay = TimeSpan.Zero;

                    if (card.View.IsDealing)
                    {
                        animDelay = card.View.AnimationDelay;
                        animEase = card.View.AnimationEase;
                    }

                    // The offset must be taken before Position is set below; afterwards it would
                    // be zero.
                    card.View.TranslateFromDelta(
                        card.View.Position - deal_position,
                        Vector2.Zero,
                        animDelay,
                        CardAnimationDuration,
                        () =>
                        {
                            // A dealt card whose shown face differs from the model is flipped. A
                            // zero flip duration sets the face directly without animating.
                            if (card.View.IsDealing && card.View.AnimationIsFaceDown != card.IsFaceDown)
                            {
                                if (card.View.FlipDuration == TimeSpan.Zero)
                                {
                                    card.View.AnimationIsFaceDown = card.IsFaceDown;
                                }
                                else
                                {
                                    card.View.Flip(TimeSpan.Zero, card.View.FlipDuration);

                                }
                            }
                        },
                        () =>
                        {
                            // Unlocks sort order, so the next Update gives the card its plain
                            // index again.
                            card.View.IsSortOrderLocked = false;
                            card.View.IsDealing = false;
                        }, animEase);

                    card.View.Position = deal_position;
                }

                card.View.Scale = Vector2.One;

                if (!card.View.IsSortOrderLocked)
                    card.View.SortOrder = cardIndex;

                card.View.IsVisible = true;
                _ = card;

                ++cardIndex;
                ++dealIndex;

                // Every DealCardCount cards moves on to the next stock slot. With a count of 3,
                // cards 0-2 use slot 0 and cards 3-5 use slot 1.
                if (dealIndex >= Stack.DealCardCount)
                {
                    ++dealsRemaining_1;
                    dealIndex = 0;
                }
            }
        }

        /// <summary>
        ///  Draws the control by calling DrawTexture in the DrawContext for the stack background (which is drawn upon)
        ///  and then does the same for each card within the stack.
        /// </summary>
        /// <param name="context">Context used for rendering the card stack.</param>
        /// <param name="gameTime">Timing information that we can use as a basis for our animations (not used).</param>
        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            // The stack background is based on one of the full card textures.  This just ensures that the background
            // will have dimensions that are the same as the card size that we're using.
            if (_cardStack.StackType != CardStackType.Stock)
            {
                // Integer math gives a 4:5 background; width 80 gives height 100.
                Size bgSize = new Size(Size.Width, Size.Width * 10 / 8);
                // Aligns the background's bottom edge with the stack's bottom.
                Vector2 pos = new Vector2(Position.X, Position.Y + Size.Height - bgSize.Height);

                // Multiplying by 0.5 scales all four channels, alpha included, so non-target
                // stacks are drawn half transparent.
                Color color = (IsDropTarget) ? Color.White : Color.White * 0.5f;

                // The scale comes from the width only, so the drawn height follows the texture's
                // own aspect ratio.
                Vector2 scale = new Vector2((float)bgSize.Width / (float)Theme.CurrentDeckTheme.StackBackgroundTexture.Width);

                context.DrawTexture(Theme.CurrentDeckTheme.StackBackgroundTexture, pos, color, Rotation,
                    Origin.TopLeft, scale);
            }
        }

        /// <summary>
        /// Set from outside this class; Draw reads it to choose the background brightness.
        /// </summary>
        public bool IsDropTarget;
    }
}
