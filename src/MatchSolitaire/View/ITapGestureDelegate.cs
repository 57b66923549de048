/*
 * Callbacks a tap gesture uses on its target: pointer capture and release by id, hit testing,
 * gesture begin and end, and the tap.
 */
using NorreTo.Game;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public interface ITapGestureDelegate
    {
        void CapturePointer(int pointerId);

        void ReleasePointer(int pointerId);

        bool HitTest(PointerEventArgs e);

        void OnBeginGesture();

        void OnEndGesture();

        void OnTapped(TappedEventArgs e);
    }
}
