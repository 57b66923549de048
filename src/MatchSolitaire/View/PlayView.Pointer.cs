/*
 * Handles pointer input for the play view and turns it into card selection, matching, dragging and
 * dropping. A Began event hit-tests the card under the pointer and records the gesture in the
 * shared _selectionInfo. Moved events turn the touch into a drag once it leaves a 15-unit square,
 * then move the card and mark the drop target. An Ended event resolves into a match, an expanded
 * selection, a drop or feedback on a covered card. Select, ExpandSelection and Drop rewrite
 * _selectedStackViews and _expandedStackViews, so UpdateHighlighter runs after them to bring the
 * highlights into line. The remaining helpers build the looping hint animation of available moves.
 */
#region การใช้เนมสเปซ

using System;
using System.Collections.Generic;
using NorreTo.Game;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion การใช้เนมสเปซ

namespace MatchSolitaire.View
{
	/// <summary>
	/// มุมมองการเล่นสำหรับการเล่นเกม
	/// </summary>
	public sealed partial class PlayView : Control
	{
		/// <inheritdoc />
		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			// A disabled view reports the event as unhandled so it can go to other controls.
			if (!Enabled)
			{
				return false;
			}

			var handled = false;
			// _selectionInfo is compared with null elsewhere, so it is a reference type, and every
			// write through this local changes the shared field that later events read.
			var selectionInfo = _selectionInfo;
			// While this view holds a touch, the base class is skipped, so nothing else can take
			// over the gesture before it ends.
			if (!selectionInfo.IsTouchInProgress)
			{
				handled = base.HandlePointerEvent(e);
			}

			if (!handled)
			{
				if (e.State == PointerEventState.Began)
				{
					// A second finger during a gesture is ignored; only a fresh touch, or a
					// single-pointer press, restarts the gesture state.
					if (!selectionInfo.IsTouchInProgress || !e.IsMultitouch)
					{
						ClearHints(_clearHintCondition);

						// A card still marked as dragging from an earlier gesture is released
						// before its reference is dropped.
						if ((selectionInfo.CardView != null) && selectionInfo.CardView.IsDragging)
						{
							selectionInfo.CardView.IsDragging = false;
						}

						// Every per-gesture field is reset. DragOrigin keeps the press point for
						// the 15-unit stationary test on later moves, and LongPressTimestamp at
						// MaxValue means no long press is pending.
						var position = e.GetPosition(this);
						selectionInfo.StackView       = null;
						selectionInfo.CardView        = null;
						selectionInfo.CanTap          = false;
						selectionInfo.CanDrag         = false;
						selectionInfo.IsDragging      = false;
						selectionInfo.DragOrigin      = position;
						selectionInfo.DidSelect       = false;
						selectionInfo.DidMatch        = false;
						selectionInfo.IsTouchInProgress = false;
						selectionInfo.IsStationary    = true;
						selectionInfo.IsTopCard       = false;
						selectionInfo.DidLongPress    = false;
						selectionInfo.LongPressTimestamp = DateTime.MaxValue;

						// Drop-target markers left from the previous gesture are cleared before a
						// new hit test.
						if (_dropTargetCardView != null)
						{
							_dropTargetCardView.IsDropTarget = false;
							_dropTargetCardView              = null;
						}

						if (_dropTargetStackView != null)
						{
							_dropTargetStackView.IsDropTarget = false;
							_dropTargetStackView              = null;
						}

						// The hit test can succeed with cardView null, for an empty stack or a
						// disabled card, so the branches below check both values. A press on the
						// stock deals straight away and claims the touch.
						if (TryHitTestCards(position, out var stackView, out var cardView))
						{
							selectionInfo.StackView = stackView;
							selectionInfo.CardView  = cardView;
							// With a power-up active, the press only records whether it hit a top
							// card; the power-up is applied on release.
							if (_activePowerUp != PowerUp.None)
							{
								if ((stackView != null) && (cardView != null) && (cardView == stackView.TopCardView))
								{
									selectionInfo.IsTopCard = true;
								}

								handled = true;
							}
							else if (stackView == _stockStackView)
							{
								// เป็นเลย์เอาท์พิเศษที่แจกไพ่ได้
								Deal();

								// ทำเครื่องหมายว่าได้จัดการการสัมผัสแล้ว
								handled = true;
							}
							else if ((selectionInfo.LockedStack != null) && (selectionInfo.LockedStack != stackView)
							         && (e.PointerButton != PointerButton.Right))
							{
								// When a stack is locked and another stack is pressed with
								// anything but the right button, only its top card is prepared for
								// a tap or drag; nothing is selected yet.
								if ((stackView != null) && (cardView != null) && (cardView == stackView.TopCardView))
								{
									selectionInfo.IsTopCard = true;
									// Dragging stays off while drag is disabled for the whole view
									// or the card is locked in place.
									selectionInfo.CanDrag   = !_disableDrag && !cardView.IsLockedInPlace;

									// ออฟเซ็ตนี้อนุญาตให้ลากโดยที่นิ้วของฉันไม่อยู่ตรงกลาง
									var pointerPosition = new Vector2(
										MathHelper.Clamp(position.X, cardView.Position.X, cardView.Position.X + _cardSize.Width),
										MathHelper.Clamp(position.Y, cardView.Position.Y, cardView.Position.Y + _cardSize.Height)
									);
									// The pointer is clamped into the card rectangle first. For
									// example, a card at (100,200) of size 80x120 pressed at
									// (130,250) gives DragOffset (-30,-50), so the grip point
									// stays under the finger. A press at (50,250) clamps to X 100
									// and gives (0,-50). DropOffset points from the pointer to the
									// card centre, so drops are tested at the centre.
									selectionInfo.DragOffset      = cardView.Position - pointerPosition;
									selectionInfo.DropOffset      = cardView.Center - pointerPosition;
									// Sets the long-press deadline to LongPressDelay after now.
									selectionInfo.LongPressTimestamp = DateTime.UtcNow.Add(LongPressDelay);
									selectionInfo.CanTap             = true;
								}

								// ทำเครื่องหมายว่าได้จัดการการสัมผัสแล้ว
								handled = true;
							}
							else if ((stackView != null) && (cardView != null))
							{
								// Only a face-up top card starts a selection. A covered or
								// face-down card still claims the touch but leaves CanTap and
								// CanDrag false, so the release takes the covered-card path.
								if ((cardView == stackView.TopCardView) && !cardView.IsFaceDown)
								{
									selectionInfo.IsTopCard = true;

									// Select may set DidMatch instead of returning true. Both
									// flags are used on release to choose between matching and
									// expanding.
									if (Select(stackView))
									{
										selectionInfo.DidSelect = true;
									}

									selectionInfo.CanTap  = true;
									selectionInfo.CanDrag = !_disableDrag && !cardView.IsLockedInPlace;

									// ออฟเซ็ตนี้อนุญาตให้ลากโดยที่นิ้วของฉันไม่อยู่ตรงกลาง
									var pointerPosition = new Vector2(
										MathHelper.Clamp(position.X, cardView.Position.X, cardView.Position.X + _cardSize.Width),
										MathHelper.Clamp(position.Y, cardView.Position.Y, cardView.Position.Y + _cardSize.Height)
									);
									selectionInfo.DragOffset      = cardView.Position - pointerPosition;
									selectionInfo.DropOffset      = cardView.Center - pointerPosition;
									selectionInfo.LongPressTimestamp = DateTime.UtcNow.Add(LongPressDelay);

									// The highlighter moves to the pressed card only when it is
									// not on the locked stack.
									if (stackView != selectionInfo.LockedStack)
									{
										_highlighterCardView = cardView;
										UpdateHighlighter();
									}

									// Shows move indicators on the non-empty play stacks that the
									// pressed stack can move to.
									ShowAvailableMoves();

									if (!cardView.IsMovable)
									{
										OnUnmovableCardTouched();
									}

									// A right-button press acts as an immediate long press.
									if (e.PointerButton == PointerButton.Right)
									{
										OnLongPress();
									}

									// ทำเครื่องหมายว่าได้จัดการการสัมผัสแล้ว
									handled = true;
								}
								else
								{
									// ทำเครื่องหมายว่าได้จัดการการสัมผัสแล้ว
									handled = true;
								}
							}
							else if (stackView != null)
							{
								// An empty or disabled spot on a stack: right-clicking a free cell
								// counts as a long press; otherwise the selection is cleared and
								// the touch stays tappable.
								if ((e.PointerButton == PointerButton.Right)
								    && (stackView.Stack.StackType == CardStackType.Freecell))
								{
									OnLongPress();
								}
								else
								{
									selectionInfo.CanTap             = true;
									selectionInfo.LongPressTimestamp = DateTime.UtcNow.Add(LongPressDelay);

									ClearSelection();

									_highlighterCardView = null;
									UpdateHighlighter();
								}

								// ทำเครื่องหมายว่าได้จัดการการสัมผัสแล้ว
								handled = true;
							}
						}

						// Only a claimed touch captures the pointer. PointerId then filters Moved
						// and Ended events to this finger, and an unclaimed press clears any
						// selection.
						if (handled)
						{
							selectionInfo.PointerId         = e.PointerId;
							selectionInfo.IsTouchInProgress = true;
						}
						else
						{
							ClearSelection();
							UpdateHighlighter();
						}
					}
				}
				else if ((e.State == PointerEventState.Moved) && !e.IsHovering && (e.PointerId == selectionInfo.PointerId))
				{
					// During a drag the position is damped past the drag boundary before anything
					// uses it.
					var position = e.GetPosition(this);
					if (selectionInfo.IsDragging)
					{
						ConstrainToDragBounds(ref position, selectionInfo.DragOffset);
					}

					// While a power-up is active, moves are claimed but change nothing.
					if (_activePowerUp == PowerUp.None)
					{
						if (selectionInfo.IsDragging)
						{
							// อัปเดตการลาก
							selectionInfo.CardView.Position = position + selectionInfo.DragOffset;

							// นำ บัตรดรอป เป็น ไฮไลต์ ถ้ามีการแตะเทงการ
							var dropHitPoint = position + selectionInfo.DropOffset;
							// Drop-target markers are rebuilt on every move, so at most one card
							// or one stack is marked at a time.
							if (_dropTargetCardView != null)
							{
								_dropTargetCardView.IsDropTarget = false;
								_dropTargetCardView              = null;
							}

							if (_dropTargetStackView != null)
							{
								_dropTargetStackView.IsDropTarget = false;
								_dropTargetStackView              = null;
							}

							// The drop is tested at the card centre (pointer plus DropOffset), not
							// at the finger.
							if (TryDropHitTestStack(selectionInfo, dropHitPoint, out var dropStackView))
							{
								// A stack with a top card, other than the source, marks that card.
								// An empty stack, or the source stack itself, marks the stack.
								if ((dropStackView.TopCardView != null) && (dropStackView != selectionInfo.StackView))
								{
									_dropTargetCardView              = dropStackView.TopCardView;
									_dropTargetCardView.IsDropTarget = true;
								}
								else
								{
									_dropTargetStackView              = dropStackView;
									_dropTargetStackView.IsDropTarget = true;
								}
							}
						}
						else
						{
							// The touch leaves the stationary state once it moves more than 15
							// units on either axis. From an origin of (100,100), (110,114) is
							// still stationary and (116,100) is not. The state never returns
							// within the gesture.
							if (selectionInfo.IsStationary)
							{
								if ((Math.Abs(position.X - selectionInfo.DragOrigin.X) > 15f)
								    || (Math.Abs(position.Y - selectionInfo.DragOrigin.Y) > 15f))
								{
									selectionInfo.IsStationary = false;
								}
							}

							// A drag starts only after the stationary square is left. Starting it
							// cancels the tap and sets the card's SortOrder to 200.
							if (selectionInfo.CanDrag)
							{
								// ตรวจสอบการตรวจสอบการปัดนิ้ว
								if (!selectionInfo.IsStationary)
								{
									selectionInfo.CardView.IsDragging = true;
									selectionInfo.CardView.SortOrder  = 200;
									selectionInfo.CanTap              = false;
									selectionInfo.IsDragging          = true;
									// Dragging from a stack other than the locked one replaces the
									// selection with the dragged stack and refreshes the
									// highlights and indicators.
									if ((selectionInfo.LockedStack != null)
									    && (selectionInfo.StackView != selectionInfo.LockedStack))
									{
										ClearSelection();
										AddSelection(selectionInfo.StackView);
										_highlighterCardView = selectionInfo.CardView;
										UpdateHighlighter();
										ShowAvailableMoves();
									}
								}
							}
							else if (selectionInfo.CanTap)
							{
								// Moving out of the stationary square turns a pending tap into
								// nothing.
								if (!selectionInfo.IsStationary)
								{
									selectionInfo.CanTap = false;
								}
							}
							else if (!selectionInfo.IsStationary)
							{
								// Neither a tap nor a drag is pending (a covered card was
								// pressed). The highlighter follows the card under the pointer,
								// but only within the stack first pressed and never on the stock.
								CardView newHighlighter = null;
								if (TryHitTestCards(position, out var newStackView, out var newCardView)
								    && (newCardView != null)
								    && (newStackView.Stack.StackType != CardStackType.Stock)
								    && (newStackView == selectionInfo.StackView))
								{
									newHighlighter = newCardView;
								}

								if (_highlighterCardView != newHighlighter)
								{
									_highlighterCardView = newHighlighter;
									UpdateHighlighter();

									if (!_isInTutorial)
									{
										// When the followed card is its stack's top card,
										// indicators show the play stacks it can move to;
										// otherwise all indicators are hidden.
										if ((newHighlighter != null) && (newHighlighter == newStackView.TopCardView))
										{
											foreach (var playStackView in _playStackViews)
											{
												var canMove = playStackView.Stack.Count > 0;
												if (canMove)
												{
													canMove = _game.CanMove(newStackView.Stack, playStackView.Stack);
												}

												_moveIndicatorViews[playStackView.Stack.Index].IsVisible = canMove;
											}
										}
										else
										{
											foreach (var moveIndicator in _moveIndicatorViews)
											{
												moveIndicator.IsVisible = false;
											}
										}
									}
								}
							}
						}
					}

					// ทำเครื่องหมายว่าได้จัดการการสัมผัสแล้ว
					handled = true;
				}
				else if ((e.State == PointerEventState.Ended) && (e.PointerId == selectionInfo.PointerId))
				{
					// Release. The position is damped the same way as on moves, so the drop point
					// matches what the user last saw.
					var position = e.GetPosition(this);
					if (selectionInfo.IsDragging)
					{
						ConstrainToDragBounds(ref position, selectionInfo.DragOffset);
					}

					// The gesture can no longer start a drag.
					selectionInfo.CanDrag = false;

					if (_activePowerUp != PowerUp.None)
					{
						// The power-up target is applied only if the press hit a face-up top card.
						// IsTopCard is set only when CardView is non-null.
						if (selectionInfo.IsTopCard && !selectionInfo.CardView.IsFaceDown)
						{
							OnPowerUpTargetSelected();
						}
					}

					else if (selectionInfo.LockedStack != null)
					{
						// The locked stack is the source whether or not the release is over it.
						var from = selectionInfo.LockedStack;
						var dropHitPoint = position + selectionInfo.DropOffset;
						// Passing false skips the final CanMove check on the chosen stack, though
						// candidates were still filtered while scanning.
						if (TryDropHitTestStack(selectionInfo, dropHitPoint, out var to, false))
						{
							if (from != to)
							{
								if (selectionInfo.IsDragging)
								{
									// Counts consecutive highlighted cards from the start of
									// from.CardViews, stopping at the first unhighlighted one.
									var highlightedCount = 0;
									foreach (var cardView in from.CardViews)
									{
										if (!cardView.IsHighlighted)
										{
											break;
										}

										highlightedCount++;
									}

									var cardCount = 0;
									// Moves cards one at a time, silently, while the destination
									// still accepts them, up to the highlighted count. Three
									// highlighted cards onto a stack that accepts two gives two
									// drops.
									while ((cardCount < highlightedCount) && _game.CanMove(from.Stack, to.Stack))
									{
										if (!Drop(from, to, false))
										{
											break;
										}

										cardCount++;
										// After each card lands in a free cell, the target is
										// found again so the next card can go to another cell. The
										// loop stops when none is found.
										if (to.Stack.StackType == CardStackType.Freecell)
										{
											if (!TryDropHitTestStack(selectionInfo, dropHitPoint, out to, false))
											{
												break;
											}
										}
									}

									// Drop sounds are spread over about 200 ms. Three cards play
									// at 0, 66.7 and 133.3 ms. More than six are capped at six
									// sounds, 40 ms apart.
									if (cardCount > 0)
									{
										var delay = TimeSpan.Zero;
										TimeSpan period;
										if (cardCount > 6)
										{
											cardCount = 6;
											period    = TimeSpan.FromMilliseconds(40d);
										}
										else
										{
											period = TimeSpan.FromMilliseconds(200d / cardCount);
										}

										while (cardCount > 0)
										{
											_gameTimer.Delay(delay,
												() => { SoundService.Instance.Play(Theme.CardDropSound); });
											delay += period;
											cardCount--;
										}
									}

									ClearSelection();
									UpdateHighlighter();

									selectionInfo.IsDragging = false;
									if (selectionInfo.CardView != null)
									{
										selectionInfo.CardView.IsDragging = false;
									}

									selectionInfo.CardView  = null;
									selectionInfo.StackView = null;
								}
								else
								{
									// A tap, not a drag, on another stack drops with sound. If the
									// source still has cards, it stays selected and locked with
									// its sequence highlighted, so further taps keep moving cards.
									if (Drop(selectionInfo.LockedStack, to))
									{
										if (from.Stack.Count > 0)
										{
											SelectStack(from);
											selectionInfo.LockedStack = from;
											selectionInfo.StackView   = from;
											selectionInfo.CardView    = from.TopCardView;
											HighlightSequence(from);
											ShowAvailableMoves();
										}
									}
								}
							}
							else
							{
								// Released over the locked stack itself: a tap there clears the
								// selection, and a drag simply ends.
								if (selectionInfo.CanTap)
								{
									ClearSelection();
									UpdateHighlighter();
								}

								selectionInfo.IsDragging = false;
								if (selectionInfo.CardView != null)
								{
									selectionInfo.CardView.IsDragging = false;
								}

								selectionInfo.CardView  = null;
								selectionInfo.StackView = null;
							}
						}
						else
						{
							// No drop stack was found, so the selection and drag state are
							// cleared.
							ClearSelection();
							UpdateHighlighter();

							selectionInfo.IsDragging = false;
							if (selectionInfo.CardView != null)
							{
								selectionInfo.CardView.IsDragging = false;
							}

							selectionInfo.CardView  = null;
							selectionInfo.StackView = null;
						}
					}
					else if (selectionInfo.CanTap)
					{
						// A completed set of selected stacks is collected as a match, and then the
						// match completion hook runs.
						if (selectionInfo.DidMatch)
						{
							MatchSelection();

							_highlighterCardView = null;
							UpdateHighlighter();

							OnMatchComplete();
						}
						else if (selectionInfo.DidSelect)
						{
							// A new selection grows to every matching top card when enough exist,
							// and the highlighter moves to the tapped card.
							ExpandSelection();

							_highlighterCardView = selectionInfo.CardView;
							UpdateHighlighter();

							OnCardTapped(selectionInfo);
						}
						else
						{
							ClearSelection();
							UpdateHighlighter();
						}

						selectionInfo.CanTap    = false;
						selectionInfo.DidMatch  = false;
						selectionInfo.CardView  = null;
						selectionInfo.StackView = null;
					}
					else if (selectionInfo.IsDragging)
					{
						var dropHitPoint = position + selectionInfo.DropOffset;
						// Dropping back onto the source stack counts as valid, so it gets no
						// invalid-drop feedback.
						var canDrop      = TryDropHitTestStack(selectionInfo, dropHitPoint, out var toStackView);
						if (canDrop)
						{
							if (selectionInfo.StackView != toStackView)
							{
								canDrop = Drop(selectionInfo.StackView, toStackView);
							}
							else
							{
								canDrop = true;
							}
						}

						if (!canDrop)
						{
							ClearSelection();
							UpdateHighlighter();

							// A failed drop reports the stack under the drop point, if any, to
							// OnInvalidDrop.
							if (TryHitTestStack(dropHitPoint, out var fromCardView))
							{
								OnInvalidDrop(selectionInfo.StackView, fromCardView);
							}
						}

						selectionInfo.IsDragging = false;
						if (selectionInfo.CardView != null)
						{
							selectionInfo.CardView.IsDragging = false;
							// CardView is cleared just after this call, so the general drag report
							// further down does not fire a second time.
							OnCardDragged(selectionInfo);
						}

						selectionInfo.CardView  = null;
						selectionInfo.StackView = null;
					}
					else if (_disableDrag)
					{
						// With dragging disabled, any other release just clears the selection.
						ClearSelection();
						UpdateHighlighter();
					}
					else if (selectionInfo.DidLongPress)
					{
						// After a long press, a selection made on the same press is kept.
						// Otherwise it is cleared, and the move hints and movable-card marks are
						// reset.
						if (!selectionInfo.DidSelect)
						{
							ClearSelection();
						}

						StopAvailableMovesAnimation();

						_highlighterCardView = null;
						UpdateHighlighter();

						UpdateMovableCards(false);
					}
					else if (!selectionInfo.IsTopCard && (selectionInfo.StackView != null)
					         && (selectionInfo.StackView.Stack.StackType == CardStackType.Playing))
					{
						// Covered card in a playing stack. A stationary tap toggles the
						// highlighter onto or off it. A drag that ends over a different stack
						// reports OnCoveredCardDragged and clears the highlighter.
						var stackView = selectionInfo.StackView;
						var cardView  = selectionInfo.CardView;
						if ((cardView != null) && (stackView != null))
						{
							if (selectionInfo.IsStationary)
							{
								OnCoveredCardTouched(cardView);

								if (cardView.IsHighlighted)
								{
									_highlighterCardView = null;
								}
								else
								{
									_highlighterCardView = cardView;
								}
							}
							else
							{
								var dropHitPoint = position + selectionInfo.DropOffset;
								if (TryHitTestStack(dropHitPoint, out var toStackView)
								    && (selectionInfo.StackView != toStackView))
								{
									OnCoveredCardDragged(cardView);
								}

								_highlighterCardView = null;
							}

							UpdateHighlighter();
						}
					}
					else
					{
						// Any other release clears both the selection and the highlighter.
						ClearSelection();
						_highlighterCardView = null;
						UpdateHighlighter();
					}

					// Any branch above that left CardView set after the pointer moved still
					// reports the drag.
					if ((selectionInfo.CardView != null) && !selectionInfo.IsStationary)
					{
						OnCardDragged(selectionInfo);
					}

					// Drop markers are always cleared at the end of a gesture.
					if (_dropTargetCardView != null)
					{
						_dropTargetCardView.IsDropTarget = false;
						_dropTargetCardView              = null;
					}

					if (_dropTargetStackView != null)
					{
						_dropTargetStackView.IsDropTarget = false;
						_dropTargetStackView              = null;
					}

					selectionInfo.IsTouchInProgress = false;
					// PointerId -1 releases the capture, so no Moved or Ended event matches until
					// the next claimed press.
					selectionInfo.PointerId         = -1;
					UpdateTutorialState();
				}
			}

			return handled;
		}

		/// <summary>
		/// Rubber-band limit on dragging: the part of the card position past _dragBoundary is cut
		/// to one eighth. With Top 50, dragOffset.Y -40 and pointer Y 10, the card would sit at
		/// -30, 80 past the edge. The pointer becomes 80, so the card sits at 40, 10 past the edge.
		/// </summary>
		private void ConstrainToDragBounds(ref Vector2 position, Vector2 dragOffset)
		{
			var dragPosition = position + dragOffset;
			if (dragPosition.Y < _dragBoundary.Top)
			{
				position.Y = _dragBoundary.Top - dragOffset.Y - ((_dragBoundary.Top - dragPosition.Y) / 8f);
			}
			else if (dragPosition.Y > _dragBoundary.Bottom)
			{
				position.Y = _dragBoundary.Bottom - dragOffset.Y + ((dragPosition.Y - _dragBoundary.Bottom) / 8f);
			}

			if (dragPosition.X < _dragBoundary.Left)
			{
				position.X = _dragBoundary.Left - dragOffset.X - ((_dragBoundary.Left - dragPosition.X) / 8f);
			}
			else if (dragPosition.X > _dragBoundary.Right)
			{
				position.X = _dragBoundary.Right - dragOffset.X + ((dragPosition.X - _dragBoundary.Right) / 8f);
			}
		}

		/// <summary>
		/// Picks the nearest stack by horizontal distance to each stack centre. Points at or below
		/// the top of the free-cell area choose among free cells, and other points choose among
		/// play stacks. The source is the locked stack when there is one, otherwise the pressed
		/// stack.
		/// </summary>
		private bool TryDropHitTestStack(SelectionInfo selectionInfo, Vector2 toPosition, out CardStackView toStackView,
			bool testMove = true)
		{
			toStackView = null;
			var fromStackView = selectionInfo.LockedStack ?? selectionInfo.StackView;

			// Moving from one free cell to another takes the nearest cell without checking
			// CanMove. From anywhere else, only the source itself or a cell that accepts the move
			// can win.
			if (toPosition.Y >= _freeCellBounds.Top)
			{
				if (fromStackView.Stack.StackType == CardStackType.Freecell)
				{
					var distance = float.MaxValue;

					foreach (var freeCellView in _freeCellViews)
					{
						var candidateDistance = Math.Abs(freeCellView.Position.X + (freeCellView.Size.Width / 2) - toPosition.X);
						if (candidateDistance < distance)
						{
							distance    = candidateDistance;
							toStackView = freeCellView;
						}
					}
				}
				else
				{
					// Drop in the free cells
					var distance = float.MaxValue;
					foreach (var freeCellView in _freeCellViews)
					{
						var candidateDistance = Math.Abs(freeCellView.Position.X + (freeCellView.Size.Width / 2) - toPosition.X);
						if (candidateDistance < distance)
						{
							if ((freeCellView == fromStackView) || _game.CanMove(fromStackView.Stack, freeCellView.Stack))
							{
								distance    = candidateDistance;
								toStackView = freeCellView;
							}
						}
					}
				}
			}
			else
			{
				// Drop in the play stacks
				float distance = _playStackViews[0].Size.Width;
				foreach (var playStackView in _playStackViews)
				{
					var candidateDistance = Math.Abs(playStackView.Position.X + (playStackView.Size.Width / 2) - toPosition.X);
					if (candidateDistance < distance)
					{
						if ((playStackView == fromStackView) || _game.CanMove(fromStackView.Stack, playStackView.Stack))
						{
							distance    = candidateDistance;
							toStackView = playStackView;
						}
					}
				}
			}

			// A hidden stack is never a drop target.
			if ((toStackView != null) && !toStackView.IsVisible)
			{
				toStackView = null;
			}

			if (toStackView != null)
			{
				// With testMove false, any stack found counts as a success.
				return testMove ? _game.CanMove(fromStackView.Stack, toStackView.Stack) : true;
			}

			return false;
		}

		/// <summary>
		/// Same stack choice as TryDropHitTestStack, then takes the first card in the stack's
		/// CardViews order whose top edge is at or above the point. The card stays null when none
		/// qualifies.
		/// </summary>
		private bool TryDropHitTestCards(SelectionInfo selectionInfo, Vector2 toPosition, out CardStackView toStackView,
			out CardView cardView)
		{
			cardView = null;
			var canDrop = TryDropHitTestStack(selectionInfo, toPosition, out toStackView);
			if (canDrop)
			{
				foreach (var toCardView in toStackView.CardViews)
				{
					if (toPosition.Y >= toCardView.Position.Y)
					{
						cardView = toCardView;
						break;
					}
				}
			}

			return canDrop;
		}

		/// <summary>
		/// The visible stock wins when its bounds contain the point. Otherwise the nearest play
		/// column within one column width is taken. A point in the free-cell band maps to the free
		/// cell with that column's index, and a point below the band matches nothing.
		/// </summary>
		private bool TryHitTestStack(Vector2 position, out CardStackView stackView)
		{
			if (_stockStackView.IsVisible)
			{
				if (_stockStackView.Bounds.Contains(position))
				{
					stackView = _stockStackView;
					return true;
				}
			}

			var foundStack = false;

			stackView = null;
			float distance = _playStackViews[0].Size.Width;
			foreach (var playStackView in _playStackViews)
			{
				var candidate = Math.Abs(playStackView.Position.X + (playStackView.Size.Width / 2) - position.X);
				if (candidate < distance)
				{
					distance  = candidate;
					stackView = playStackView;
				}
			}

			if (stackView != null)
			{
				foundStack = true;
				if (position.Y >= _freeCellBounds.Top)
				{
					if (position.Y <= _freeCellBounds.Bottom)
					{
						stackView = _freeCellViews[stackView.Stack.Index];
					}
					else
					{
						stackView  = null;
						foundStack = false;
					}
				}
			}

			// Hidden stacks do not count as hits.
			if ((stackView != null) && !stackView.IsVisible)
			{
				stackView  = null;
				foundStack = false;
			}

			return foundStack;
		}

		/// <summary>
		/// Free cells give their top card. Other stacks give the first card in CardViews order
		/// whose top edge is at or above the point.
		/// </summary>
		private bool TryHitTestCards(Vector2 position, out CardStackView stackView, out CardView cardView)
		{
			cardView = null;
			var foundStack = TryHitTestStack(position, out stackView);
			if (foundStack)
			{
				if (stackView.Stack.StackType == CardStackType.Freecell)
				{
					cardView = stackView.TopCardView;
				}
				else
				{
					foreach (var candidateView in stackView.CardViews)
					{
						if (position.Y >= candidateView.Position.Y)
						{
							cardView   = candidateView;
							break;
						}
					}
				}
			}

			// A disabled card is dropped, but the stack still counts as found, so callers can
			// handle a press on its empty area.
			if ((cardView != null) && !cardView.IsEnabled)
			{
				cardView = null;
			}

			return foundStack;
		}

		/// <summary>
		/// Adds a tapped stack to the selection and returns true when it was newly selected; a
		/// completed set sets DidMatch instead. With MatchSize 2: an empty selection adds the
		/// stack. A second, matching stack fills the set and sets DidMatch. A non-matching one
		/// restarts the selection with itself. Tapping a stack already in a full set also sets
		/// DidMatch.
		/// </summary>
		private bool Select(CardStackView selectedStackView)
		{
			var didSelect = false;
			if (_selectedStackViews.Count == _game.MatchSize)
			{
				var isPresent = false;
				foreach (var stackView in _selectedStackViews)
				{
					if (stackView == selectedStackView)
					{
						isPresent = true;
						break;
					}
				}

				if (isPresent)
				{
					_selectionInfo.DidMatch = true;
				}
				else
				{
					ClearSelection();
					AddSelection(selectedStackView);
					didSelect = true;
				}
			}
			else if (_selectedStackViews.Count > 0)
			{
				var isCandidate = true;
				foreach (var stackView in _selectedStackViews)
				{
					if (stackView == selectedStackView)
					{
						isCandidate = false;
						break;
					}
				}

				if (isCandidate)
				{
					var candidateView = selectedStackView.TopCardView;
					// Candidates are compared with the top card of the first selected stack.
					if (Matches(candidateView, _selectedStackViews[0].TopCardView))
					{
						AddSelection(selectedStackView);

						if (_selectedStackViews.Count == _game.MatchSize)
						{
							_selectionInfo.DidMatch = true;
						}
						else
						{
							didSelect = true;
						}
					}
					else
					{
						ClearSelection();
						AddSelection(selectedStackView);

						didSelect = true;
					}
				}
				else
				{
					// Re-tapping a stack already selected in an unfinished set uses the expanded
					// stacks. Exactly MatchSize becomes the selection and a match. More shows the
					// ambiguity hint. Fewer only refreshes the highlights.
					if (_expandedStackViews.Count == _game.MatchSize)
					{
						_selectedStackViews.Clear();
						foreach (var stackView in _expandedStackViews)
						{
							_selectedStackViews.Add(stackView);
						}

						_expandedStackViews.Clear();

						_selectionInfo.DidMatch = true;
					}
					else if (_expandedStackViews.Count > _game.MatchSize)
					{
						ShowHint(
							$"{LocalizableString.Localize("AMBIGUOUS MATCH!")}\r\n{LocalizableString.Localize("TAP THE CARDS ONE AT A TIME TO COLLECT")}");
					}
					else
					{
						UpdateHighlighter();
					}
				}
			}
			else
			{
				AddSelection(selectedStackView);
				didSelect = true;
			}

			return didSelect;
		}

		/// <summary>
		/// Counts active stacks whose top card matches the first selected top card. Only when at
		/// least MatchSize match are they all put in _expandedStackViews and made to vibrate. Fewer
		/// leaves the previous expansion untouched.
		/// </summary>
		private void ExpandSelection()
		{
			if (_selectedStackViews.Count == 0)
			{
				return;
			}

			var selectedView = _selectedStackViews[0].TopCardView;
			if (selectedView != null)
			{
				var count = 0;
				foreach (var activeStackView in _activeStackViews)
				{
					if ((activeStackView.TopCardView != null)
					    && _game.Matches(activeStackView.TopCardView.Card, selectedView.Card))
					{
						count++;
					}
				}

				if (count >= _game.MatchSize)
				{
					_expandedStackViews.Clear();
					foreach (var activeStackView in _activeStackViews)
					{
						var topCardView = activeStackView.TopCardView;
						if ((topCardView != null) && _game.Matches(topCardView.Card, selectedView.Card))
						{
							_expandedStackViews.Add(activeStackView);
							topCardView.Vibrate(true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the selection even when the move fails, and hands Move a one-element selection
		/// holding the source stack.
		/// </summary>
		private bool Drop(CardStackView fromStackView, CardStackView toStackView, bool playSound = true)
		{
			var didDrop = false;
			ClearSelection();
			if ((fromStackView != null) && (toStackView != null))
			{
				_selectedStackViews.Add(fromStackView);
				didDrop = Move(_selectedStackViews, toStackView, playSound);
			}

			UpdateHighlighter();
			return didDrop;
		}

		/// <summary>
		/// With a face-up highlighter card outside the tutorial, each visible card is highlighted
		/// exactly when it matches that card; hidden cards keep their flag. Otherwise every card is
		/// cleared.
		/// </summary>
		private void UpdateHighlighter()
		{
			var lander = _highlighterCardView;
			if ((lander != null) && !lander.IsFaceDown && !_isInTutorial)
			{
				foreach (var cardView in _cardSpriteBatch)
				{
					if (cardView.IsVisible)
					{
						var highlight = Matches(cardView, lander);
						cardView.IsHighlighted = highlight;
					}
				}
			}
			else
			{
				foreach (var cardView in _cardSpriteBatch)
				{
					cardView.IsHighlighted = false;
				}
			}

			// Journey levels then apply or clear hint highlights through the hint generator.
			if (_journeyLevel != null)
			{
				if (_hintHighlightingEnabled)
				{
					_hintGenerator.HighlightNextMatch(_journeyLevel, _game);
				}
				else
				{
					_hintGenerator.ClearHighlights(_game);
				}
			}

			// Runs last and only turns highlights on, so the top cards of available matches stay
			// highlighted whatever the passes above did.
			HighlightAvailableMatches();
		}

		private void HighlightAvailableMatches()
		{
			// Every source stack's top card in each unique Match move is highlighted.
			foreach (var move in _game.EnumerateUniqueMoves())
			{
				if (move.MoveType == CardMoveType.Match)
				{
					foreach (var source in move.Sources)
					{
						source.TopCard.View.IsHighlighted = true;
					}
				}
			}
		}

		/// <summary>
		/// Highlights every card of the given value in the active stacks, covered ones included; it
		/// never clears a highlight.
		/// </summary>
		private void HighlightCardValue(CardValue value)
		{
			foreach (var stack in _game.Board.ActiveStacks)
			{
				foreach (var card in stack.Cards)
				{
					if (card.Value == value)
					{
						card.View.IsHighlighted = true;
					}
				}
			}
		}

		/// <summary>
		/// Indicators are indexed by Stack.Index, and empty play stacks never show one. The pressed
		/// stack in _selectionInfo must be set before this runs.
		/// </summary>
		private void ShowAvailableMoves()
		{
			if (_selectionInfo != null)
			{
				if (!_isInTutorial)
				{
					foreach (var playStackView in _playStackViews)
					{
						var canMove = playStackView.Stack.Count > 0;
						if (canMove)
						{
							canMove = _game.CanMove(_selectionInfo.StackView.Stack, playStackView.Stack);
						}

						_moveIndicatorViews[playStackView.Stack.Index].IsVisible = canMove;
					}
				}
			}
		}

		/// <summary>
		/// Builds one chained animation that shows each available move with a ghost card. Moves
		/// from the source stack (the single selected stack, else the pressed one) play first, and
		/// all others follow.
		/// </summary>
		private void StartAvailableMovesAnimation(bool includeEmptyStacks = true, TimeSpan delay = default)
		{
			// The ghost card is created once, hidden, added to the tutorial sprite batch and
			// reused by every step.
			if (_animatedCardView == null)
			{
				_animatedCardView = new CardView(new Card(CardSuit.Diamonds, CardValue.Ace, CollectibleId.None));
				_animatedCardView.IsVisible = false;

				_tutorialSpriteBatch.Add(_animatedCardView);
			}

			// Any running hint animation is stopped before a new one is built.
			_availableMovesAnimation?.Stop();

			_animatedCardView.Opacity = 0.5f;
			CardStackView sourceStackView = null;
			if ((_selectedStackViews != null) && (_selectedStackViews.Count == 1))
			{
				sourceStackView = _selectedStackViews[0];
			}
			else if (_selectionInfo != null)
			{
				sourceStackView = _selectionInfo.StackView;
			}

			var immediateActions   = new List<AnimationAction>();
			var eventualActions    = new List<AnimationAction>();
			Animation newAnimation;

			// A non-default delay adds a leading wait step before the first move.
			if (delay != default)
			{
				immediateActions.Add(new AnimationAction((completion) => { _gameTimer.Delay(delay, completion); }));
			}

			foreach (var fromStackView in _activeStackViews)
			{
				var fromCardView = fromStackView.TopCardView;
				if ((fromCardView != null) && !fromCardView.IsFaceDown)
				{
					foreach (var toStackView in _playStackViews)
					{
						// First pass: moves onto non-empty play stacks that CanMove accepts.
						if (_game.CanMove(fromStackView.Stack, toStackView.Stack)
						    && (toStackView.Stack.Count != 0))
						{
							var moveAction = CreateMoveAnimationAction(fromCardView, fromStackView, toStackView);
							if (sourceStackView == fromStackView)
							{
								immediateActions.Add(moveAction);
							}
							else
							{
								eventualActions.Add(moveAction);
							}
						}
					}
				}
			}

			// Each top card is also shown moving to the nearest empty play stack by index
			// distance, other than its own stack. From index 3 with empty stacks 0 and 5, stack 5
			// wins (distance 2 against 3). On a tie the first one found is kept.
			if (includeEmptyStacks)
			{
				foreach (var fromStackView in _activeStackViews)
				{
					var fromCardView = fromStackView.TopCardView;
					if ((fromCardView != null) && !fromCardView.IsFaceDown)
					{
						CardStackView toStackView = null;
						foreach (var candidateStackView in _playStackViews)
						{
							if (candidateStackView.Stack.Count == 0)
							{
								if ((candidateStackView.Stack.StackType != fromStackView.Stack.StackType)
								    || (candidateStackView.Stack.Index != fromStackView.Stack.Index))
								{
									if ((toStackView == null)
									    || (Math.Abs(candidateStackView.Stack.Index - fromStackView.Stack.Index)
									        < Math.Abs(toStackView.Stack.Index - fromStackView.Stack.Index)))
									{
										toStackView = candidateStackView;
									}
								}
							}
						}

						if (toStackView != null)
						{
							var moveAction = CreateMoveAnimationAction(fromCardView, fromStackView, toStackView);
							if (sourceStackView == fromStackView)
							{
								immediateActions.Add(moveAction);
							}
							else
							{
								eventualActions.Add(moveAction);
							}
						}
					}
				}

				// Last pass: each play stack's top card is shown moving to the nearest empty free
				// cell by index.
				foreach (var fromStackView in _playStackViews)
				{
					var fromCardView = fromStackView.TopCardView;
					if ((fromCardView != null) && !fromCardView.IsFaceDown)
					{
						CardStackView toStackView = null;
						foreach (var candidateStackView in _freeCellViews)
						{
							if (candidateStackView.Stack.Count == 0)
							{
								if ((candidateStackView.Stack.StackType != fromStackView.Stack.StackType)
								    || (candidateStackView.Stack.Index != fromStackView.Stack.Index))
								{
									if ((toStackView == null)
									    || (Math.Abs(candidateStackView.Stack.Index - fromStackView.Stack.Index)
									        < Math.Abs(toStackView.Stack.Index - fromStackView.Stack.Index)))
									{
										toStackView = candidateStackView;
									}
								}
							}
						}

						if (toStackView != null)
						{
							var moveAction = CreateMoveAnimationAction(fromCardView, fromStackView, toStackView);
							if (sourceStackView == fromStackView)
							{
								immediateActions.Add(moveAction);
							}
							else
							{
								eventualActions.Add(moveAction);
							}
						}
					}
				}
			}

			// AndThen goes between every pair of actions, so the steps play one after another: A,
			// then B, then C.
			newAnimation = new Animation();
			var includeAndThen = false;
			foreach (var immediateAction in immediateActions)
			{
				if (includeAndThen)
				{
					newAnimation.AndThen();
				}
				else
				{
					includeAndThen = true;
				}

				newAnimation.Add(immediateAction);
			}

			foreach (var eventualAction in eventualActions)
			{
				if (includeAndThen)
				{
					newAnimation.AndThen();
				}
				else
				{
					includeAndThen = true;
				}

				newAnimation.Add(eventualAction);
			}

			newAnimation.Start();
			_availableMovesAnimation = newAnimation;
		}

		/// <summary>
		/// Positions are read when the step runs, not when it is built. The ghost is placed in the
		/// bottom-right card slot of the destination, then slides there from the source slot over
		/// 750 ms.
		/// </summary>
		private AnimationAction CreateMoveAnimationAction(CardView sourceCardView, CardStackView sourceStackView,
			CardStackView destinationStackView)
		{
			return new AnimationAction((completion) =>
			{
				var size                   = _cardSize;
				var sourceCardPosition     = new Vector2(sourceStackView.Bounds.Right - size.Width, sourceStackView.Bounds.Bottom - size.Height);
				var destinationCardPosition = new Vector2(destinationStackView.Bounds.Right - size.Width, destinationStackView.Bounds.Bottom - size.Height);

				_animatedCardView.IsVisible = false;

				_animatedCardView.Position = destinationCardPosition;
				_animatedCardView.Clone(sourceCardView);
				_animatedCardView.TranslateFromDelta(sourceCardPosition - destinationCardPosition, Vector2.Zero, TimeSpan.Zero,
					TimeSpan.FromMilliseconds(750d), () =>
					{
						// The ghost appears only when the slide starts, and hides on completion
						// before the next step is signalled.
						_animatedCardView.IsVisible = true;
					}, () =>
					{
						_animatedCardView.IsVisible = false;
						completion();
					}, new CubicEase(EasingMode.EaseInOut));
			});
		}

		/// <summary>
		/// Stops the hint sequence and fades the ghost out over 250 ms, then hides it.
		/// </summary>
		private void StopAvailableMovesAnimation()
		{
			_availableMovesAnimation?.Stop();
			if (_animatedCardView != null)
			{
				_animatedCardView.FadeTo(0f, TimeSpan.Zero, TimeSpan.FromMilliseconds(250d), null,
					() => { _animatedCardView.IsVisible = false; });
			}
		}

		/// <summary>
		/// Marks every card in the active stacks as movable again; slots with no card or no view
		/// are skipped.
		/// </summary>
		private void ResetMovableCards()
		{
			foreach (var stack in _game.Board.ActiveStacks)
			{
				foreach (var card in stack.Cards)
				{
					if (card?.View != null)
					{
						card.View.IsMovable = true;
					}
				}
			}
		}
	}
}
