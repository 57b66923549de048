/*
 * Mirroring flags; setting both gives 3.
 */
using System;

namespace NorreTo.Game
{
    [Flags]
    public enum FlipOptions
    {
        None = 0,

        FlipHorizontally = 1,

        FlipVertically = 2,
    }
}
