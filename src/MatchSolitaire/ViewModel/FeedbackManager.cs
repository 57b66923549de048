using Android.Content;
using MatchSolitaire.Android;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.ViewModel
{
    public sealed class FeedbackManager
    {
        public static readonly FeedbackManager Instance = new FeedbackManager();

        private const string AppStoreRatingUrl = "market://details?id=com.draritia.matchsolitaire";
        private const string FeedbackEmailAddress = "support@games.example";

        private FeedbackManager()
        {
        }

        /// <summary>
        /// Opens the game's page in the app store, where the player can rate it.
        /// </summary>
        public void LaunchAppStoreRating()
        {
            StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(AppStoreRatingUrl)));
        }

        /// <summary>
        /// Asks the player for a rating at a good moment of the game.
        /// </summary>
        public void RequestReview()
        {
            LaunchAppStoreRating();
        }

        public void SendEmail(string subject, string body)
        {
            Intent intent = new Intent(Intent.ActionSendto, global::Android.Net.Uri.Parse("mailto:" + FeedbackEmailAddress));
            intent.PutExtra(Intent.ExtraSubject, subject);
            if (body != null)
            {
                intent.PutExtra(Intent.ExtraText, body);
            }

            StartActivity(intent);
        }

        private static void StartActivity(Intent intent)
        {
            _ = ((MainActivity) Game.Activity).StartActivityAsync(intent);
        }
    }
}
