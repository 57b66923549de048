/*
 * Stores an anchor as fractions of the free space, which the controls multiply by the room left
 * over. In Image, X 0.5 with 100 units of spare width places the texture 50 units from the left.
 * The Vector2 property passes the same fractions to APIs that take vectors.
 */
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// A normalized anchor point, (0, 0) at the top left and (1, 1) at the bottom right.
    /// </summary>
    public struct Origin
    {
        public static readonly Origin TopLeft = new Origin(0, 0);
        public static readonly Origin TopCenter = new Origin(0.5f, 0);
        public static readonly Origin MiddleLeft = new Origin(0, 0.5f);
        public static readonly Origin Center = new Origin(0.5f, 0.5f);
        public static readonly Origin MiddleRight = new Origin(1, 0.5f);
        public static readonly Origin BottomLeft = new Origin(0, 1);
        public static readonly Origin BottomCenter = new Origin(0.5f, 1);

        public float X;

        public float Y;

        public Origin(float x, float y)
        {
            X = x;
            Y = y;
        }

        public Vector2 Vector2
        {
            get { return new Vector2(X, Y); }
        }
    }
}
