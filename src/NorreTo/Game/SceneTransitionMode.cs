/*
 * Direction of a scene transition: forward or back.
 */
namespace NorreTo.Game
{
    public enum SceneTransitionMode
    {
        Forward,

        Back,
    }
}
