/*
 * List view selection: none (0) or a single item (1).
 */
namespace NorreTo.Game.Controls
{
    public enum ListViewSelectionMode
    {
        None = 0,
        Single = 1,
    }
}
