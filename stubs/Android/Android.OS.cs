// Stand-in for Android.OS, Android.Runtime, Android.Util, Android.Net and Android.Provider (Xamarin.Android): Build
// answers Android 8.1 (API 27, below 28: the game has no Android View here, so MainActivity skips the insets listener);
// Handler has no message loop to post to; Settings hold no values; AndroidEnvironment is raised by the host on an
// unhandled exception.
using System;

namespace Android.OS
{
    /// <summary>Carries nothing: only the analytics stand-in, which sends nothing, is given one.</summary>
    public sealed class Bundle
    {
        public void PutString(string key, string value) { }

        public void PutLong(string key, long value) { }

        public void PutDouble(string key, double value) { }
    }

    /// <summary>
    /// Only these two API levels are declared; Android's enum has a value for every API level.
    /// </summary>
    public enum BuildVersionCodes
    {
        JellyBeanMr1 = 17,
        OMr1 = 27,
    }

    public static class Build
    {
        /// <summary>
        /// Manufacturer and Model are fixed here, whereas on Android they name the actual device.
        /// </summary>
        public static string Manufacturer => "MonoGame";

        public static string Model => "DesktopGL";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.OMr1;

            public static string Release => "8.1";
        }
    }

    /// <summary>There is no message loop here: nothing can be posted (Post and PostDelayed answer false, as Android does when the loop is gone).</summary>
    public sealed class Handler
    {
        public bool Post(Action action) => false;

        public bool PostDelayed(Action action, long delayMillis) => false;
    }
}

namespace Android.Runtime
{
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void RaiseThrowable(Exception exception)
        {
            UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
        }
    }

    public sealed class RaiseThrowableEventArgs : EventArgs
    {
        internal RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Util
{
    public sealed class DisplayMetrics
    {
        public int WidthPixels { get; internal set; }
        public int HeightPixels { get; internal set; }
        public float Xdpi { get; internal set; }
        public float Ydpi { get; internal set; }
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    /// <summary>No system setting has a value here: every getter answers its default (or null).</summary>
    public sealed class Settings
    {
        public static class System
        {
            public const string AnimatorDurationScale = "animator_duration_scale";

            public static string GetString(Content.ContentResolver resolver, string name) => null;

            public static float GetFloat(Content.ContentResolver resolver, string name, float def) => def;
        }

        public static class Global
        {
            public const string AnimatorDurationScale = "animator_duration_scale";

            public static float GetFloat(Content.ContentResolver resolver, string name, float def) => def;
        }
    }
}
