/*
 * Text wrapping either at whitespace only or at any position.
 */
namespace NorreTo.Game.Controls
{
    public enum LineBreakMode
    {
        Whitespace,
        Any,
    }
}
