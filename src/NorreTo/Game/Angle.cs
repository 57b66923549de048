/*
 * A small immutable value type holding an angle in radians. It is built from degrees, radians or a
 * vector's direction, and its arithmetic adds, subtracts or negates the raw value.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// An angle in radians.
    /// </summary>
    public struct Angle
    {
        /// <summary>
        /// This equals default(Angle), since the field stays 0.
        /// </summary>
        public static readonly Angle Zero = new Angle();
        public static readonly Angle QuarterCircle = new Angle(MathHelper.PiOver2);
        public static readonly Angle HalfCircle = new Angle(MathHelper.Pi);

        readonly float _radians;

        /// <summary>
        /// No normalization is done: two half circles add to 2π, not 0.
        /// </summary>
        Angle(float radians)
        {
            _radians = radians;
        }

        public float Radians
        {
            get { return _radians; }
        }

        public static Angle FromRadians(float radians)
        {
            return new Angle(radians);
        }

        public static Angle FromDegrees(float degrees)
        {
            return new Angle(MathHelper.ToRadians(degrees));
        }

        public static Angle FromVector(Vector2 vector)
        {
            // Atan2 of Y then X gives a direction in (-π, π]: (0, 1) gives π/2, (-1, 0) gives π,
            // and the zero vector gives 0.
            return new Angle((float)Math.Atan2(vector.Y, vector.X));
        }

        public static Angle operator +(Angle a, Angle b)
        {
            return new Angle(a._radians + b._radians);
        }

        public static Angle operator -(Angle a, Angle b)
        {
            return new Angle(a._radians - b._radians);
        }

        public static Angle operator -(Angle a)
        {
            return new Angle(-a._radians);
        }
    }

    public static class AngleExtensions
    {
        public static Angle ToAngle(this Vector2 vector)
        {
            return Angle.FromVector(vector);
        }
    }
}
