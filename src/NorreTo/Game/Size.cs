/*
 * Integer width and height pair with value equality and an explicit conversion from an XNA Point.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    [Serializable]
    public struct Size
    {
        public static readonly Size PNG = new Size(512, 512);

        public static readonly Size JPEG = new Size(512, 512);

        /// <summary>
        /// 0 by 0, the same as default(Size).
        /// </summary>
        public static readonly Size Empty = new Size();

        public int Width;

        public int Height;

        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public Size(int size)
            : this(size, size)
        {
        }

        /// <summary>
        /// X becomes Width and Y becomes Height.
        /// </summary>
        public static explicit operator Size(Point point)
        {
            return new Size(point.X, point.Y);
        }

        public static bool operator ==(Size a, Size b)
        {
            return a.Width == b.Width && a.Height == b.Height;
        }

        public static bool operator !=(Size a, Size b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // True only for a boxed Size with equal width and height.
            return obj is Size other && this == other;
        }

        public override int GetHashCode()
        {
            // Hashes the pair as a tuple, so equal sizes hash alike.
            return (Width, Height).GetHashCode();
        }
    }
}
