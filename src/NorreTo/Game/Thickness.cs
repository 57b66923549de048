/*
 * Holds the four side widths as a mutable value type with exact value equality. The constructors
 * fill the sides from one, two or four numbers, and Horizontal and Vertical add up the opposite
 * sides.
 */
namespace NorreTo.Game
{
    /// <summary>
    /// The widths of the four sides of a frame, such as a margin, a padding or nine-slice caps.
    /// </summary>
    public struct Thickness
    {
        /// <summary>
        /// This is the default struct, so all four sides are zero.
        /// </summary>
        public static readonly Thickness None = new Thickness();

        public float Left;

        public float Top;

        public float Right;

        public float Bottom;

        public Thickness(float uniform)
            : this(uniform, uniform, uniform, uniform)
        {
        }

        /// <summary>
        /// For example, new Thickness(4, 2) gives Left 4, Top 2, Right 4 and Bottom 2, so
        /// Horizontal is 8 and Vertical is 4.
        /// </summary>
        public Thickness(float horizontal, float vertical)
            : this(horizontal, vertical, horizontal, vertical)
        {
        }

        public Thickness(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Horizontal
        {
            get { return Left + Right; }
        }

        public float Vertical
        {
            get { return Top + Bottom; }
        }

        public static bool operator ==(Thickness a, Thickness b)
        {
            // Compares the sides exactly, with no tolerance, so widths that differ only by float
            // rounding are unequal.
            return a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom;
        }

        public static bool operator !=(Thickness a, Thickness b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Thickness other && this == other;
        }

        public override int GetHashCode()
        {
            // Hashes the same four fields that the equality operator compares, so equal
            // thicknesses give equal hashes.
            return (Left, Top, Right, Bottom).GetHashCode();
        }
    }
}
