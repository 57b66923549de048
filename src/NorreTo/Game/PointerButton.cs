/*
 * Pointer button; None is the default value.
 */
namespace NorreTo.Game
{
    public enum PointerButton
    {
        None,

        Left,

        Right
    }
}
