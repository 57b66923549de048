/*
 * Which party owns a texture: the content manager, a parent, or the object itself.
 */
namespace NorreTo.Game
{
    internal enum TextureOwner
    {
        ContentManager,
        Parent,
        Self
    }
}
