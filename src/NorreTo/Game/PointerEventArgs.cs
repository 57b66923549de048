using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    public enum PointerEventState
    {
        Moved = 1,

        Began = 2,

        Ended = 3
    }

    public struct PointerEventArgs
    {
        public int PointerId;

        public PointerButton PointerButton;

        public Vector2 Position;

        public PointerEventState PointerEventState;
    }
}
