/*
 * Easing curves for animations. Each EasingFunctionBase subclass supplies only an ease-in curve f
 * over normalized time 0 to 1 through EaseInCore, and Ease derives the other shapes from it
 * according to EasingMode.
 */
namespace NorreTo.Game
{
    public enum EasingMode
    {
        None,

        EaseOut,

        EaseIn,

        EaseInOut,

        EaseOutIn
    }

    public interface IEasingFunction
    {
        float Ease(float normalizedTime);

        EasingMode EasingMode { get; set; }
    }

    /// <summary>
    /// Base class of the easing functions: derived classes give the ease-in curve, the mode folds it.
    /// </summary>
    public abstract class EasingFunctionBase : IEasingFunction
    {
        /// <summary>
        /// Without an argument the mode is EaseOut, which is also what LinearEase starts with.
        /// </summary>
        protected EasingFunctionBase(EasingMode easingMode = EasingMode.EaseOut)
        {
            EasingMode = easingMode;
        }

        public EasingMode EasingMode { get; set; }

        /// <summary>
        /// With CubicEase at t = 0.25: EaseIn gives 0.25³ = 0.015625, EaseOut gives 1 − 0.75³ =
        /// 0.578125, and EaseInOut gives 0.5³ / 2 = 0.0625.
        /// </summary>
        public float Ease(float normalizedTime)
        {
            switch (EasingMode)
            {
                case EasingMode.EaseIn:
                    return EaseInCore(normalizedTime);
                case EasingMode.EaseOut:
                    return 1 - EaseInCore(1 - normalizedTime);
                case EasingMode.EaseInOut:
                    // Each half runs f at double speed and half height. At t = 0.5 both branches
                    // give 0.5 when f(1) = 1.
                    return normalizedTime < 0.5f
                        ? EaseInCore(normalizedTime * 2) / 2
                        : 1 - EaseInCore((1 - normalizedTime) * 2) / 2;
                case EasingMode.EaseOutIn:
                    return normalizedTime < 0.5f
                        ? (1 - EaseInCore(1 - normalizedTime * 2)) / 2
                        : 0.5f + EaseInCore(normalizedTime * 2 - 1) / 2;
                // None, or any undefined mode, returns t unchanged.
                default:
                    return normalizedTime;
            }
        }

        protected abstract float EaseInCore(float normalizedTime);
    }

    /// <summary>
    /// With f(t) = t, every mode returns t itself.
    /// </summary>
    public class LinearEase : EasingFunctionBase
    {
        protected override float EaseInCore(float normalizedTime)
        {
            return normalizedTime;
        }
    }

    public class CubicEase : EasingFunctionBase
    {
        public CubicEase(EasingMode easingMode = EasingMode.EaseOut) : base(easingMode)
        {
        }

        protected override float EaseInCore(float normalizedTime)
        {
            return normalizedTime * normalizedTime * normalizedTime;
        }
    }

    public class BackEase : EasingFunctionBase
    {
        public BackEase(EasingMode easingMode) : base(easingMode)
        {
        }

        public float Amplitude { get; set; } = 1;

        /// <summary>
        /// With Amplitude 1 at t = 0.5 this gives 0.125 − 0.5 = −0.375, so the curve dips below 0
        /// before reaching 1 at t = 1, where the sine term is 0.
        /// </summary>
        protected override float EaseInCore(float normalizedTime)
        {
            return normalizedTime * normalizedTime * normalizedTime - normalizedTime * Amplitude * (float)System.Math.Sin(System.Math.PI * normalizedTime);
        }
    }

    public class ExponentialEase : EasingFunctionBase
    {
        private readonly float _exponent;

        public ExponentialEase(float exponent, EasingMode easingMode) : base(easingMode)
        {
            _exponent = exponent;
        }

        protected override float EaseInCore(float normalizedTime)
        {
            // Scaled so that f(0) = 0 and f(1) = 1. The exponent must be nonzero, because 0 makes
            // both the numerator and the denominator 0 and the result NaN.
            return (float)((System.Math.Exp(_exponent * normalizedTime) - 1) / (System.Math.Exp(_exponent) - 1));
        }
    }

    /// <summary>
    /// Cubic bezier curve from (0,0) to (1,1) through the control points (x1,y1) and (x2,y2), as in CSS.
    /// </summary>
    public class CubicBezierEase : EasingFunctionBase
    {
        private readonly float _x1, _y1, _x2, _y2;

        public CubicBezierEase(float x1, float y1, float x2, float y2, EasingMode easingMode) : base(easingMode)
        {
            _x1 = x1;
            _y1 = y1;
            _x2 = x2;
            _y2 = y2;
        }

        /// <summary>
        /// One coordinate of the curve at parameter t, with the end coordinates fixed at 0 and 1,
        /// so only the two control values are passed.
        /// </summary>
        private static float Bezier(float t, float p1, float p2)
        {
            var u = 1 - t;
            return 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t;
        }

        protected override float EaseInCore(float normalizedTime)
        {
            // Find the curve parameter whose x is the time by bisection, then take its y.
            float low = 0, high = 1, t = normalizedTime;
            // Twenty halvings pin t to within 2^-20 of the answer. Bisection needs x to rise with
            // t, which holds when x1 and x2 lie in 0 to 1.
            for (int i = 0; i < 20; i++)
            {
                t = (low + high) / 2;
                if (Bezier(t, _x1, _x2) < normalizedTime)
                    low = t;
                else
                    high = t;
            }
            // y is taken at the last midpoint, not at either final bound.
            return Bezier(t, _y1, _y2);
        }
    }
}
