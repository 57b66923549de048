/*
 * Kind of navigation: forward, back or uninstall.
 */
namespace NorreTo.Game
{
    public enum NavigationMode
    {
        Forward,

        Back,

        Uninstall,
    }
}
