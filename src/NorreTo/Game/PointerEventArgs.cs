/*
 * Pointer input data shared by touch and mouse. The constructor maps an XNA TouchLocationState
 * onto Began, Ended or Moved and stores the raw values, and GetPosition converts the window
 * position into a control's or a scene's coordinates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace NorreTo.Game
{
    /// <summary>
    /// Numbering starts at 1, so a default PointerEventArgs has state 0, which matches no member.
    /// </summary>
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

        public PointerEventArgs(TouchLocationState state, int pointerId, Vector2 screenPosition, bool isMouse, float scrollWheelDelta, int touchCount, int touchIndex, float horizontalScrollWheelDelta = 0, PointerButton button = PointerButton.None)
        {
            PointerId = pointerId;
            PointerButton = button;
            Position = screenPosition;
            // Pressed maps to Began and Released to Ended; every other state, including Moved and
            // Invalid, becomes Moved.
            PointerEventState = state == TouchLocationState.Pressed ? PointerEventState.Began
                : state == TouchLocationState.Released ? PointerEventState.Ended : PointerEventState.Moved;
            IsMouse = isMouse;
            ScrollWheelDelta = scrollWheelDelta;
            HorizontalScrollWheelDelta = horizontalScrollWheelDelta;
            TouchCount = touchCount;
            TouchIndex = touchIndex;
            // Starts false. Because this is a struct, setting it later changes only the copy it is
            // set on.
            IsPointerCaptured = false;
        }

        public PointerEventState State
        {
            get { return PointerEventState; }
        }

        /// <summary>
        /// Gets the position in window pixels.
        /// </summary>
        public Vector2 ScreenPosition
        {
            get { return Position; }
        }

        public bool IsMouse { get; }

        public float ScrollWheelDelta { get; }

        public float HorizontalScrollWheelDelta { get; }

        /// <summary>
        /// Gets the number of touches (or mouse buttons) down.
        /// </summary>
        public int TouchCount { get; }

        public int TouchIndex { get; }

        /// <summary>
        /// Gets or sets whether the event is delivered to the control capturing the pointer.
        /// </summary>
        public bool IsPointerCaptured { get; set; }

        /// <summary>
        /// True from two touches or buttons down.
        /// </summary>
        public bool IsMultitouch
        {
            get { return TouchCount > 1; }
        }

        /// <summary>
        /// Gets whether the mouse moves with no button down.
        /// </summary>
        public bool IsHovering
        {
            // Needs IsMouse, a Moved state and no buttons down, so a press or release never counts
            // as hovering.
            get { return IsMouse && TouchCount == 0 && PointerEventState == PointerEventState.Moved; }
        }

        /// <summary>
        /// Delegates to the control's FromViewportPosition; the scene overload uses
        /// UnprojectFromViewport instead.
        /// </summary>
        public Vector2 GetPosition(Control control)
        {
            return control.FromViewportPosition(Position);
        }

        public Vector2 GetPosition(Scene scene)
        {
            return scene.UnprojectFromViewport(Position);
        }
    }
}
