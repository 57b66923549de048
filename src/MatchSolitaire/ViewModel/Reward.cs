/*
 * Describes one reward as coins, stars or a count of a power-up, with optional display text and a
 * source tag. The factory methods fix which flag is set, and IsPowerUp is derived from whether the
 * power-up differs from PowerUp.None. Multiply scales the count of an existing reward.
 */
namespace MatchSolitaire.ViewModel 
{
    public sealed class Reward
    {
        public readonly bool IsCoins;
        public readonly bool IsStars;
        public readonly bool IsPowerUp;
        public readonly PowerUp PowerUp;
        public readonly string Text;
        public readonly int Count;
        /// <summary>
        /// Unlike the other fields, Source is not readonly and can be changed after creation.
        /// </summary>
        public RewardSource Source;

        private Reward(
            PowerUp powerUp,
            bool isCoins,
            bool isStars,
            int count,
            string text,
            RewardSource source = RewardSource.Unspecified)
        {
            this.PowerUp = powerUp;
            this.IsCoins = isCoins;
            this.IsStars = isStars;
            // Compares by reference, so only the PowerUp.None instance itself counts as no
            // power-up.
            this.IsPowerUp = !object.ReferenceEquals(powerUp, PowerUp.None);
            this.Count = count;
            this.Text = text;
            this.Source = source;
        }

        /// <summary>
        /// Shared empty reward: no flags set, a count of 0 and no text.
        /// </summary>
        public static readonly Reward None = new Reward(
            PowerUp.None,
            isCoins: false,
            isStars: false,
            count: 0,
            text: null,
            source: RewardSource.Unspecified);

        public static Reward CreateCoinReward(
            int count,
            string text = null,
            RewardSource source = RewardSource.Unspecified)
        {
            return new Reward(
                PowerUp.None,
                isCoins: true,
                isStars: false,
                count: count,
                text: text,
                source: source);
        }

        /// <summary>
        /// Star rewards take no text or source, so Source stays Unspecified.
        /// </summary>
        public static Reward CreateStarReward(int count)
        {
            return new Reward(
                PowerUp.None,
                isCoins: false,
                isStars: true,
                count: count,
                text: null);
        }

        public static Reward CreatePowerUpReward(
            PowerUp powerUp,
            int count,
            RewardSource source = RewardSource.Unspecified)
        {
            return new Reward(
                powerUp,
                isCoins: false,
                isStars: false,
                count: count,
                text: null,
                source: source);
        }

        /// <summary>
        /// Returns a new reward with Count multiplied and the same kind and power-up; the text is
        /// dropped and Source resets to Unspecified. Example: 20 coins times 3 gives 60 coins.
        /// </summary>
        public static Reward Multiply(Reward reward, int multiplier)
        {
            return new Reward(
                reward.PowerUp,
                isCoins: reward.IsCoins,
                isStars: reward.IsStars,
                count: reward.Count * multiplier,
                text: null);
        }
    }
}
