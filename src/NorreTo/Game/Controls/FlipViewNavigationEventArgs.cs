/*
 * Tells a FlipView page and its listeners whether the page change came from user input.
 */
using System;

namespace NorreTo.Game.Controls
{
    public class FlipViewNavigationEventArgs : EventArgs
    {
        public FlipViewNavigationEventArgs()
        {

        }
        public bool IsUserNavigation { get; internal set; }
    }
}
