/*
 * Shared power-up arrays for sections: an empty set, the four standard power-ups, and Undo alone.
 */
namespace MatchSolitaire.ViewModel
{
    public static class PowerUpCollection
    {
        public static readonly PowerUp[] None = new PowerUp[0];
        public static readonly PowerUp[] All = new PowerUp[]
        {
            PowerUp.Undo, PowerUp.Sink, PowerUp.Wild, PowerUp.Collect
        };
        public static readonly PowerUp[] UndoOnly = new PowerUp[] { PowerUp.Undo };
    }
}
