// The host: plays Android's part for MainActivity on MonoGame DesktopGL. It starts the activity as the launcher (or a
// link) does, and passes on what Android would: focus and pause follow the game window's Activated/Deactivated, and
// the window's close deactivates the game first.
using System;
using System.Reflection;
using Android.Content;
using Android.Runtime;
using MatchSolitaire.Android;
using MatchSolitaire.View;

namespace Android.App
{
    internal static class HostProgram
    {
        /// <summary>Usage: MatchSolitaire [link], e.g. a shared deal https://links.example/play/...</summary>
        public static void Main(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => AndroidEnvironment.RaiseThrowable(e.ExceptionObject as Exception);

            Launch(args.Length > 0 ? args[0] : null, null);
        }

        /// <summary>
        /// Creates MainActivity with an Intent (its Data the link, if any) and calls OnCreate, which runs the game until its
        /// window closes (Game.Run blocks on DesktopGL). <paramref name="started"/> is called once the game exists, just
        /// before it runs; later links reach the activity through <see cref="Activity.PerformNewIntent"/>.
        /// </summary>
        internal static MainActivity Launch(string link, Action<MainActivity> started)
        {
            var activity = new MainActivity();
            activity.Intent = new Intent(link != null ? Intent.ActionView : Intent.ActionMain, link != null ? Net.Uri.Parse(link) : null);

            activity.ContentViewSet = () =>
            {
                var game = GameMain.GameInstance;
                var platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
                var isActive = platform.GetType().GetProperty("IsActive");

                // A device's window is its screen: the back buffer starts at the screen's size, as full screen keeps it.
                var graphics = (Microsoft.Xna.Framework.GraphicsDeviceManager)game.Services.GetService(typeof(Microsoft.Xna.Framework.IGraphicsDeviceManager));
                var displayMode = Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                graphics.PreferredBackBufferWidth = displayMode.Width;
                graphics.PreferredBackBufferHeight = displayMode.Height;

                // Android resumes the activity once the game has started, but MonoGame activates the game before it is
                // initialized, and GameBase then skips OnResume: that first activation is kept silent (the game is already
                // marked active) and raised on the first frame instead.
                var isActiveField = isActive.DeclaringType.GetField("_isActive", BindingFlags.NonPublic | BindingFlags.Instance);
                isActiveField.SetValue(platform, true);
                game.ExecuteOnGameThreadAsync(_ =>
                {
                    isActiveField.SetValue(platform, false);
                    isActive.SetValue(platform, true);
                });

                game.Activated += (sender, e) =>
                {
                    activity.PerformResume();
                    activity.OnWindowFocusChanged(true);
                };
                game.Deactivated += (sender, e) =>
                {
                    activity.OnWindowFocusChanged(false);
                    activity.PerformPause();
                };
                game.Exiting += (sender, e) =>
                {
                    // Leaving the app pauses it first, as when it loses focus: MonoGame deactivates the game.
                    isActive.SetValue(platform, false);
                };
                started?.Invoke(activity);
            };

            activity.PerformCreate(null);
            return activity;
        }
    }
}
