/*
 * Shares a link by opening the Android chooser for a plain-text send intent whose text is the
 * description and URL joined by a space; Game.Activity must be a MainActivity, whose
 * StartActivityAsync supplies the result.
 */
using System.Threading.Tasks;
using Android.Content;
using MatchSolitaire.Android;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.ViewModel
{
    public static class ShareManager
    {
        public static async Task<bool> TryShareUrlAsync(string url, string subject, string description)
        {
            Intent sendIntent = new Intent();
            sendIntent.SetAction(Intent.ActionSend);
            sendIntent.PutExtra(Intent.ExtraText, description + " " + url);
            sendIntent.SetType("text/plain");

            Intent chooser = Intent.CreateChooser(sendIntent, (string) null);
            return await ((MainActivity) Game.Activity).StartActivityAsync(chooser);
        }
    }
}
