/*
 * Carries the index of the snap point that a scroll has just settled on.
 */
using System;

namespace NorreTo.Game.Controls
{
    public class ScrolledToSnapPointEventArgs : EventArgs
    {
        public ScrolledToSnapPointEventArgs(int snapIndex)
        {
            SnapIndex = snapIndex;
        }

        public int SnapIndex { get; }
    }
}
