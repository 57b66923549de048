using System;

namespace NorreTo.Game
{
    /// <summary>
    /// Provides data for the navigation methods of a <see cref="Scene"/>.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(NavigationMode navigationMode)
        {
            NavigationMode = navigationMode;
        }

        public NavigationMode NavigationMode
        {
            get;
        }
    }
}
