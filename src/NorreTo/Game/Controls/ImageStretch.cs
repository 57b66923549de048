/*
 * Ways an image is fitted to its area; None is the default.
 */
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    public enum ImageStretch
    {
        None,
        Fill,
        UniformFit,
        UniformFill
    }
}
