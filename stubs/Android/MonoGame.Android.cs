// Stand-in for MonoGame's Android-only parts: Microsoft.Xna.Framework.AndroidGameActivity and the static
// Game.Activity property (here a C# 14 static extension property on DesktopGL's Game).
using Android.OS;

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : global::Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Game.Activity = this;
        }
    }

    public static class AndroidGameExtensions
    {
        private static AndroidGameActivity _activity;

        extension(Game)
        {
            /// <summary>The activity that runs the game, set by its OnCreate.</summary>
            public static AndroidGameActivity Activity
            {
                get { return _activity; }
                internal set { _activity = value; }
            }
        }
    }
}
