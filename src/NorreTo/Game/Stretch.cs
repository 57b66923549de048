/*
 * Stretch modes: none or vertical.
 */
namespace NorreTo.Game
{
    public enum Stretch
    {
        None,
        Vertical
    }
}
