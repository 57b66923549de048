/*
 * Turns game events into named analytics events with key/value parameters and forwards them to one
 * provider. These events are screen views, level start, end and restart, currency and power-up
 * earnings and spending, and redemptions. A single shared instance is used. Initialize must be
 * given a provider first, because until then every event is silently dropped. Each public method
 * packs its arguments into name/value pairs, widening integers to long and turning level names
 * into strings, and LogEvent copies the pairs into a dictionary for the provider.
 */
using System.Collections.Generic;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.Analytics
{
    public sealed class AnalyticsManager
    {
        /// <summary>
        /// The only instance; the private constructor keeps any other from being made.
        /// </summary>
        public static readonly AnalyticsManager Instance = new AnalyticsManager();

        /// <summary>
        /// Null until Initialize; LogEvent checks it, so events logged earlier are dropped rather
        /// than failing.
        /// </summary>
        private IAnalyticsProvider _provider;

        private AnalyticsManager()
        {
        }

        public void Initialize(IAnalyticsProvider provider)
        {
            // Refusing null here means that once set, _provider is never null again.
            if (provider == null)
            {
                throw new System.ArgumentNullException("provider");
            }

            _provider = provider;
        }

        private void LogEvent(string eventName, params (string Name, object Value)[] parameters)
        {
            if (_provider == null)
            {
                return;
            }

            // A later pair with the same name overwrites an earlier one in the bundle.
            var bundle = new Dictionary<string, object>();
            foreach (var parameter in parameters)
            {
                bundle[parameter.Name] = parameter.Value;
            }

            _provider.LogEvent(eventName, bundle);
        }

        public void NavigateTo(string screenName)
        {
            LogEvent("screen_view", ("screen_name", screenName));
        }

        public void StartLevel(LevelName levelName)
        {
            // The implicit conversion gives null for a null LevelName, so the parameter is sent
            // with a null value instead of throwing.
            LogEvent("level_start", ("level_name", (string)levelName));
        }

        public void CompleteLevel(LevelName levelName)
        {
            // success is always 1 here; ints are widened to long because providers expect string,
            // long or double values.
            LogEvent("level_end", ("level_name", (string)levelName), ("success", 1L));
        }

        public void RestartLevel(LevelName levelName)
        {
            LogEvent("level_restart", ("level_name", (string)levelName));
        }

        public void LevelUp(int level)
        {
            LogEvent("level_up", ("level", (long)level));
        }

        public void TutorialStep(int level, int step)
        {
            LogEvent("tutorial_step", ("level", (long)level), ("step", (long)step));
        }

        public void SpendPowerUp(PowerUp powerUp, LevelName levelName)
        {
            LogEvent("spend_power_up", ("item_name", powerUp.Id), ("level_name", (string)levelName));
        }

        public void SpendVirtualCurrency(string currencyName, int value, PowerUp powerUp)
        {
            LogEvent("spend_virtual_currency", ("virtual_currency_name", currencyName), ("value", (long)value), ("item_name", powerUp.Id));
        }

        public void EarnVirtualCurrency(string currencyName, int value, SourceCategory sourceCategory, string source)
        {
            LogEvent("earn_virtual_currency", ("virtual_currency_name", currencyName), ("value", (long)value), ("source_category", sourceCategory.ToString()), ("source", source));
        }

        public void EarnPowerUp(PowerUp powerUp, int count, SourceCategory sourceCategory, string source)
        {
            LogEvent("earn_power_up", ("item_name", powerUp.Id), ("value", (long)count), ("source_category", sourceCategory.ToString()), ("source", source));
        }

        public void EarnReward(Reward reward, SourceCategory sourceCategory, string source)
        {
            // At most one event is logged, coins checked first; a reward that is none of the three
            // logs nothing.
            if (reward.IsCoins)
            {
                EarnVirtualCurrency(VirtualCurrencyName.Coins, reward.Count, sourceCategory, source);
            }
            else if (reward.IsPowerUp)
            {
                EarnPowerUp(reward.PowerUp, reward.Count, sourceCategory, source);
            }
            else if (reward.IsStars)
            {
                EarnVirtualCurrency(VirtualCurrencyName.Stars, reward.Count, sourceCategory, source);
            }
        }

        public void RedeemInvitation()
        {
            LogEvent("redeem_invitation");
        }

        public void RedeemReferral()
        {
            LogEvent("redeem_referral");
        }

        public void RedeemGift(int coinCount)
        {
            LogEvent("redeem_gift", ("value", (long)coinCount));
        }
    }
}
