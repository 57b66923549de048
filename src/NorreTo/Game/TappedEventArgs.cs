using System;

namespace NorreTo.Game
{
    /// <summary>
    /// Provides data for a tap recognized by a <see cref="TapGestureRecognizer"/>.
    /// </summary>
    public class TappedEventArgs : EventArgs
    {
    }
}
