// Stand-in for Android.App (Xamarin.Android): Activity with its lifecycle, Application.Context, AlertDialog, and the
// manifest attributes. The host (HostProgram) calls the protected lifecycle methods through the internal Perform* helpers.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public Window Window { get; } = new Window();

        /// <summary>Called by SetContentView: the host learns that the activity's content (the game) is ready.</summary>
        internal Action ContentViewSet;

        public void SetContentView(View view)
        {
            ContentViewSet?.Invoke();
        }

        /// <summary>No other application can open here: writes what it was asked to open to standard error, then answers Canceled at once.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Console.Error.WriteLine("StartActivity: " + intent);
            OnActivityResult(requestCode, Result.Canceled, null);
        }

        /// <summary>The game's thread is the UI thread here: runs the action at once.</summary>
        public void RunOnUiThread(Action action)
        {
            action();
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnPause() { }

        protected virtual void OnResume() { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnWindowFocusChanged(bool hasFocus) { }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void PerformPause() => OnPause();

        internal void PerformResume() => OnResume();
    }

    public sealed class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    /// <summary>No dialog can be shown here: Show answers as if the user chose the negative button.</summary>
    public class AlertDialog
    {
        public sealed class Builder
        {
            private EventHandler<DialogClickEventArgs> _negative;

            public Builder(Context context) { }

            public void SetTitle(string title) { }

            public void SetMessage(string message) { }

            public void SetView(View view) { }

            public void SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { }

            public void SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _negative = handler;
            }

            public void SetCancelable(bool cancelable) { }

            public void Show()
            {
                _negative?.Invoke(this, new DialogClickEventArgs());
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public bool ResizeableActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }

        public string[] Categories { get; set; }
        public string[] DataHosts { get; set; }
        public string[] DataSchemes { get; set; }
        public string[] DataPathPrefixes { get; set; }
        public bool AutoVerify { get; set; }
    }
}
