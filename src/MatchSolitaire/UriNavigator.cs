using Android.Content;
using MatchSolitaire.Android;
using Microsoft.Xna.Framework;

namespace MatchSolitaire
{
    public static class UriNavigator
    {
        /// <summary>
        /// Opens the web page in the device's browser.
        /// </summary>
        public static void NavigateToUrl(string url)
        {
            Intent intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url));
            _ = ((MainActivity) Game.Activity).StartActivityAsync(intent);
        }
    }
}
