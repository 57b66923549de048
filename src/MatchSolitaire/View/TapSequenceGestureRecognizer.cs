/*
 * Turns raw pointer events into whole-number gesture inputs and checks them against a fixed
 * sequence, calling OnSequenceComplete once it is matched. HandlePointerEvent collects one gesture
 * from first press to final release. Mouse gestures are encoded as the OR of the pressed button
 * values, and touch gestures as the highest touch index plus one; the result is passed to
 * HandleInput. A wrong input spoils the attempt until ResetInputValue arrives. Once the sequence
 * is complete, every further non-reset input fires the callback again.
 */
using System;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    sealed class TapSequenceGestureRecognizer
    {
        private int[] _sequence;
        private int _sequenceIndex;
        private bool _isSequenceValid;
        private bool _isGesturePossible;
        private int _gestureInput;
        private int _touchesDown;
        private bool _isSequenceComplete;

        /// <summary>
        /// Input that clears progress at any point. With the default 3, a three-finger tap, or a
        /// tap on the right third of the title screen's strip, starts over.
        /// </summary>
        internal int ResetInputValue = 3;

        internal Action OnSequenceComplete = null;

        internal TapSequenceGestureRecognizer(params int[] sequence)
        {
            if (sequence == null) throw new ArgumentNullException("sequence");
            _sequence = sequence;
            _sequenceIndex = 0;
            _isSequenceValid = true;
        }

        internal void Reset()
        {
            _sequenceIndex = 0;
            _isSequenceValid = true;
            _isSequenceComplete = false;
        }

        internal void HandlePointerLost()
        {
            // Drops the gesture in progress without touching sequence progress.
            _isGesturePossible = false;
        }

        internal bool HandlePointerEvent(PointerEventArgs e)
        {
            bool handled;
            if (e.IsMouse)
            {
                if (!_isGesturePossible)
                {
                    if (e.State == PointerEventState.Began)
                    {
                        _isGesturePossible = true;
                        _gestureInput = (int)e.PointerButton;
                        handled = true;
                    }
                    else
                    {
                        handled = false;
                    }
                }
                else
                {
                    if (e.State == PointerEventState.Began)
                    {
                        // Buttons pressed during one gesture accumulate, so holding two buttons
                        // yields their combined value.
                        int newGestureInput = _gestureInput | (int)e.PointerButton;
                        if (newGestureInput > _gestureInput) _gestureInput = newGestureInput;
                    }
                    else if (e.State == PointerEventState.Ended && e.TouchCount == 0)
                    {
                        _isGesturePossible = false;
                        HandleInput(_gestureInput);
                    }
                    handled = true;
                }
            }
            else
            {
                if (!_isGesturePossible)
                {
                    if (e.State == PointerEventState.Began)
                    {
                        _isGesturePossible = true;
                        // A touch gesture counts fingers by index: the third finger down has index
                        // 2, giving input 3.
                        _gestureInput = e.TouchIndex + 1;
                        _touchesDown = e.TouchCount;
                        handled = true;
                    }
                    else
                    {
                        handled = false;
                    }
                }
                else
                {
                    // The down count is refreshed from TouchCount only on events for the first
                    // touch, and is otherwise decremented on each release. The gesture commits
                    // when it reaches zero.
                    if (e.TouchIndex == 0)
                    {
                        _touchesDown = e.TouchCount;
                    }
                    if (e.State == PointerEventState.Began)
                    {
                        if (e.TouchIndex + 1 > _gestureInput) _gestureInput = e.TouchIndex + 1;
                    }
                    else if (e.State == PointerEventState.Ended)
                    {
                        _touchesDown--;
                        if (_touchesDown == 0)
                        {
                            _isGesturePossible = false;
                            HandleInput(_gestureInput);
                        }
                    }
                    handled = true;
                }
            }
            return handled;
        }

        internal void HandleInput(int input)
        {
            if (input == ResetInputValue)
            {
                Reset();
                return;
            }

            if (_isSequenceComplete)
            {
                OnSequenceComplete?.Invoke();
                return;
            }

            // Example with 2,2,1,1,2,2: inputs 2, 2, 1 advance the index to 3. A following 2 marks
            // the attempt invalid, and later inputs are ignored until a reset.
            if (_isSequenceValid)
            {
                var expectedInput = _sequence[_sequenceIndex];
                if (input == expectedInput)
                {
                    _sequenceIndex++;
                    if (_sequenceIndex >= _sequence.Length)
                    {
                        _isSequenceComplete = true;
                        OnSequenceComplete?.Invoke();
                        return;
                    }
                }
                else
                {
                    _isSequenceValid = false;
                }
            }
        }
    }
}
