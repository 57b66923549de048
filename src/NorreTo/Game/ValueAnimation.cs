/*
 * Drives a value from a start to an end over time. Start resets the run, and each Update adds the
 * frame time and waits out the delay. It then fires the started callback once and sets Value by
 * easing the elapsed fraction and passing it to the subclass's Lerp. At the end the run either
 * restarts from the start value when Loop is set, or settles on the end value, stops and fires the
 * completed callback.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Animates a value from a start to an end value over a duration, after a delay. The owner calls Update every frame.
    /// </summary>
    public abstract class ValueAnimation<T>
    {
        private T _from;
        private T _to;
        private TimeSpan _delay;
        private TimeSpan _duration;
        private TimeSpan _elapsed;
        private bool _hasStarted;
        private Action _completedAction;
        private Action _startedAction;

        protected ValueAnimation(IEasingFunction easingFunction)
        {
            EasingFunction = easingFunction;
        }

        public IEasingFunction EasingFunction { get; set; }

        public bool Loop { get; set; }

        public bool IsRunning { get; private set; }

        public T Value { get; private set; }

        public void Start(T from, T to, TimeSpan delay, TimeSpan duration, Action completed = null, Action started = null)
        {
            _from = from;
            _to = to;
            _delay = delay;
            _duration = duration;
            _elapsed = TimeSpan.Zero;
            _hasStarted = false;
            _completedAction = completed;
            _startedAction = started;
            // Value holds the start value for the whole delay.
            Value = from;
            IsRunning = true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        public void Update(GameTime gameTime)
        {
            if (!IsRunning)
                return;

            _elapsed += gameTime.ElapsedGameTime;
            if (_elapsed < _delay)
                return;

            if (!_hasStarted)
            {
                _hasStarted = true;
                _startedAction?.Invoke();
                // The started callback may have called Stop, or Start again with a delay still to
                // wait, so the frame ends here rather than computing from the interrupted run.
                if (!IsRunning || _elapsed < _delay)
                    return;
            }

            var time = _elapsed - _delay;
            if (time < _duration)
            {
                // For example, with a 200 ms duration and time at 50 ms, amount is 0.25 before
                // easing; a zero duration never gets here, because time < duration is false, so
                // there is no division by zero.
                var amount = (float)(time.TotalMilliseconds / _duration.TotalMilliseconds);
                Value = Lerp(_from, _to, EasingFunction != null ? EasingFunction.Ease(amount) : amount);
            }
            else if (Loop)
            {
                Value = _from;
                // Setting elapsed back to the delay restarts at time zero without repeating the
                // delay or the started callback; the overshoot past the duration is dropped, and
                // completed never fires while Loop is set.
                _elapsed = _delay;
            }
            else
            {
                Value = _to;
                IsRunning = false;
                // IsRunning is cleared before the callback, so the callback can call Start again.
                _completedAction?.Invoke();
            }
        }

        protected abstract T Lerp(T from, T to, float amount);
    }

    public class FloatAnimation : ValueAnimation<float>
    {
        public FloatAnimation(IEasingFunction easingFunction = null) : base(easingFunction)
        {
        }

        protected override float Lerp(float from, float to, float amount)
        {
            // An easing result outside 0 to 1 extrapolates past the ends.
            return from + (to - from) * amount;
        }
    }

    public class Vector2Animation : ValueAnimation<Vector2>
    {
        public Vector2Animation(IEasingFunction easingFunction) : base(easingFunction)
        {
        }

        protected override Vector2 Lerp(Vector2 from, Vector2 to, float amount)
        {
            return from + (to - from) * amount;
        }
    }

    public class ColorAnimation : ValueAnimation<Color>
    {
        public ColorAnimation(IEasingFunction easingFunction) : base(easingFunction)
        {
        }

        protected override Color Lerp(Color from, Color to, float amount)
        {
            // Each channel is rounded to nearest-even, and MonoGame's int Color constructor clamps
            // each channel to 0..255; for example, red from 0 to 255 at 0.5 gives 127.5, which
            // rounds to 128.
            return new Color(
                (int)Math.Round(from.R + (to.R - from.R) * amount),
                (int)Math.Round(from.G + (to.G - from.G) * amount),
                (int)Math.Round(from.B + (to.B - from.B) * amount),
                (int)Math.Round(from.A + (to.A - from.A) * amount));
        }
    }
}
