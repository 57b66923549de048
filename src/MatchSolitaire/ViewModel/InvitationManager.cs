/*
 * Turns invitation, referral and promo codes into coin rewards through one shared instance. Codes
 * arrive as numbers or inside URI query strings, where they are parsed as invariant-culture
 * unsigned integers and handed to the numeric overloads. A successful server claim, or a referral
 * credit with no server call, becomes a coin reward that is queued for display on the main
 * journey, collected into it, and then reported to analytics. The player's own invitation code is
 * read from Settings and is fetched from the game client only while it is still 0.
 */
using Match.Client;
using MatchSolitaire.Analytics;
using MatchSolitaire.Client;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace MatchSolitaire.ViewModel
{
    public sealed class InvitationManager
    {
        public static readonly InvitationManager Instance = new InvitationManager();

        private InvitationManager()
        {
        }

        /// <summary>
        /// Returns Failed when no invitation code can be obtained; otherwise a download URI
        /// carrying the code in its ref query parameter.
        /// </summary>
        internal async Task<AsyncResult<Uri>> TryGetRewardedInvitationUrlAsync()
        {
            AsyncResult<Uri> result = AsyncResult<Uri>.Failed;

            ulong invitationCode = Settings.Instance.InvitationCode;
            if (invitationCode == 0)
            {
                // Settings is read again after a successful fetch, so the fetch has to leave the
                // new code there; a fetch that leaves it at 0 still yields Failed.
                if (await GameClient.Instance.TryGetInvitationCodeAsync())
                {
                    invitationCode = Settings.Instance.InvitationCode;
                }
            }

            if (invitationCode != 0)
            {
                Uri uri = new Uri(FormattableString.Invariant($"https://game.example/download?ref={invitationCode}"));
                result = AsyncResult<Uri>.Succeeded(uri);
            }

            return result;
        }

        internal async Task<bool> TryClaimInvitationRewardAsync(Uri invitationUri)
        {
            bool result = false;

            // A missing, non-numeric or out-of-range ref value returns false without calling the
            // server.
            var query = invitationUri.ParseQuery();
            if (query != null)
            {
                var refValue = query["ref"];
                if (refValue != null)
                {
                    if (ulong.TryParse(refValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var code))
                    {
                        result = await TryClaimInvitationRewardAsync(code);
                    }
                }
            }

            return result;
        }

        internal async Task<bool> TryClaimInvitationRewardAsync(ulong invitationCode)
        {
            bool success = false;

            // A code of 0 counts as no code and returns false.
            if (invitationCode > 0)
            {
                var result = await GameClient.Instance.TryClaimInvitationRewardAsync(invitationCode);
                if (result.ErrorCode == InvitationRewardErrorCode.None)
                {
                    var reward = Reward.CreateCoinReward(result.CoinReward);
                    reward.Source = RewardSource.Invitation;

                    // The reward is queued for display before it is collected, and every reward in
                    // this class follows that order.
                    Journey.Main.QueueRewardForDisplay(reward);
                    Journey.Main.CollectReward(reward);

                    AnalyticsManager.Instance.RedeemInvitation();
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Credits coins directly, with no code and no server call.
        /// </summary>
        internal void ClaimReferralReward(int coinCount)
        {
            var reward = Reward.CreateCoinReward(coinCount);
            reward.Source = RewardSource.Referral;

            Journey.Main.QueueRewardForDisplay(reward);
            Journey.Main.CollectReward(reward);

            AnalyticsManager.Instance.RedeemReferral();
        }

        internal async Task<bool> TryClaimPromoRewardAsync(Uri promoUri)
        {
            bool result = false;

            var query = promoUri.ParseQuery();
            if (query != null)
            {
                var codeValue = query["code"];
                if (codeValue != null)
                {
                    if (ulong.TryParse(codeValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var code))
                    {
                        result = await TryClaimPromoRewardAsync(code);
                    }
                }
            }

            return result;
        }

        internal async Task<bool> TryClaimPromoRewardAsync(ulong promoCode)
        {
            bool success = false;

            if (promoCode > 0)
            {
                var result = await GameClient.Instance.TryClaimPromoRewardAsync(promoCode);
                // Unlike invitation claims, a promo that succeeds but grants no coins counts as a
                // failure.
                if (result.ErrorCode == PromoRewardErrorCode.None
                    && result.CoinReward > 0)
                {
                    var reward = Reward.CreateCoinReward(result.CoinReward);
                    reward.Source = RewardSource.Gift;

                    Journey.Main.QueueRewardForDisplay(reward);
                    Journey.Main.CollectReward(reward);

                    AnalyticsManager.Instance.RedeemGift(result.CoinReward);
                    success = true;
                }
            }

            return success;
        }
    }
}
