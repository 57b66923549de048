/*
 * Contract for a scrolling area with a settable position, virtual bounds and optional snapping.
 * TryFindNearestSnapPoint turns a position and velocity into a snap position and index, and
 * listeners receive OnScrolledToSnapPoint.
 */
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    public interface IScrollingEvents
    {
        void OnScrolledToSnapPoint(ScrolledToSnapPointEventArgs snapPointEventArgs);
    }

    public interface IScrollingRegion
    {
        Vector2 Position { get; set; }

        Rectangle VirtualBounds { get; }

        bool IsSnapEnabled { get; }

        bool TryFindNearestSnapPoint(Vector2 position, Vector2 velocity, out Vector2 snapPosition, out int snapIndex);
    }
}
