/*
 * Defines the fixed set of power-ups as shared static instances, each with an identifier, display
 * name, description, cost and unit count; the private constructor stops any others being made.
 */
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    public sealed class PowerUp
    {
        public static readonly PowerUp None = new PowerUp("none", "None", "", 0, 0);
        public static readonly PowerUp Undo = new PowerUp("undo", "Undo", "Undoes the last move", 0, 1);
        public static readonly PowerUp Swap = new PowerUp("swap", "Swap", "Swaps a card with a random card!", 25, 1);
        public static readonly PowerUp Shuffle = new PowerUp("shuffle", "Shuffle", "Shuffles a column!", 25, 1);
        public static readonly PowerUp Sink = new PowerUp("sink", "Push", "Pushes a card under the stack!", 25, 1);
        public static readonly PowerUp Wild = new PowerUp("wild", "Wild", "Creates a wild card!", 50, 1);
        public static readonly PowerUp Collect = new PowerUp("collect", "Collect", "Collects a match!", 50, 1);
        public static readonly PowerUp Hint = new PowerUp("hint", "Hint", "Provides a hint!", 50, 1);

        private PowerUp(string id, string name, string description, int cost, int units)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
            this.Cost = cost;
            this.Units = units;
            // Integer division, with 0 units giving 0 instead of dividing by zero; every instance
            // here has 1 or 0 units, so it equals Cost or is 0.
            this.CostPerUnit = ((units == 0) ? 0 : (cost / units));
        }

        public string Id { get; }

        public string Name { get; }

        public string Description { get; }

        public int Cost { get; }

        public int Units { get; }

        public int CostPerUnit { get; }
    }
}
