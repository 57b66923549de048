/*
 * Android entry activity that hosts the game. OnCreate hooks unhandled-exception reporting,
 * analytics, remote config, the ad provider and the launch deep link before running the game.
 * Lifecycle events are forwarded to the IronSource SDK and trigger a remote-config refresh.
 * StartActivityAsync maps StartActivityForResult onto tasks keyed by request code. .NET exceptions
 * are converted into Java exceptions for Crashlytics. The Fullscreen region keeps immersive mode
 * on and passes display-cutout safe insets to the game as its margin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;

using Uri = System.Uri;
using Exception = System.Exception;
using Trace = NorreTo.Diagnostics.Trace;
using Firebase.Crashlytics;
using Microsoft.Xna.Framework;
using NorreTo.Diagnostics;
using NorreTo.Game;
using MatchSolitaire.View;
using MatchSolitaire.Analytics;

namespace MatchSolitaire.Android
{
    /// <summary>
    /// SingleInstance launch mode delivers later VIEW intents through OnNewIntent instead of
    /// creating a new activity. The listed ConfigurationChanges keep rotation and keyboard changes
    /// from recreating the activity and the running game.
    /// </summary>
    [global::Android.App.Activity(Name = "com.draritia.matchsolitaire.MainActivity", Label = "Match Solitaire", MainLauncher = true, Icon = "@mipmap/ic_launcher", Theme = "@style/Theme.Splash", AlwaysRetainTaskState = true, LaunchMode = global::Android.Content.PM.LaunchMode.SingleInstance, ScreenOrientation = ScreenOrientation.FullSensor, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.Keyboard | global::Android.Content.PM.ConfigChanges.KeyboardHidden | global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.ScreenLayout, ResizeableActivity = true)]
    [global::Android.App.IntentFilter(new string[] { "android.intent.action.VIEW" }, Categories = new string[] { Intent.CategoryBrowsable, Intent.CategoryDefault }, DataHosts = new string[] { "deeplink.example", "www.deeplink.example" }, DataSchemes = new string[] { "http", "https" }, DataPathPrefixes = new string[] { "/play", "/download", "/redeem" }, AutoVerify = true)]
    public class MainActivity : Microsoft.Xna.Framework.AndroidGameActivity, global::Android.Views.View.IOnApplyWindowInsetsListener
    {
        private GameMain _game;
        private global::Android.Views.View _contentView;
        // Request codes start at 1 and increase with each call, so codes are never reused within
        // this activity instance.
        private int _nextActivityRequestCode = 1;
        // Maps each pending request code to its task; an entry is removed once its result arrives.
        private Dictionary<int, TaskCompletionSource<bool>> _waitingActivities = new Dictionary<int, TaskCompletionSource<bool>>();

        protected override void OnCreate(Bundle bundle)
        {
            Trace.Write(0xB1EF6B35);

            base.OnCreate(bundle);

            // Subscribed before the rest of the setup, so exceptions raised by later
            // initialization are also sent to Crashlytics.
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            AnalyticsManager.Instance.Initialize(new FirebaseAnalyticsProvider());

            // Display cutout modes exist from API 28. ShortEdges lets the content draw into the
            // cutout area, and OnApplyWindowInsets then reports the safe region.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 28) {
                Window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.ShortEdges;
            }

            // Stays null when the app is launched without intent data, and is still passed to
            // HandleDeepLink.
            Uri attributionUri = null;
            var androidUri = Intent?.Data;
            if (androidUri != null) {
                attributionUri = new Uri(androidUri.ToString());
            }

            _game = new GameMain();
            _game.HandleDeepLink(attributionUri);
            // Gives the game a way to look for a link on the clipboard later.
            _game.AttributionUriCallback = GetAttributionUriFromClipboard;

            // This must run before the first OnResume, because Update returns early until
            // initialization is done.
            FirebaseRemoteConfigProvider.Instance.Initialize();

            var adProvider = new IronSourceAdProvider("IRONSOURCE_APP_KEY", "DefaultInterstitial", "DefaultRewardedVideo", "DefaultOfferWall");
            AdManager.Instance.Initialize(adProvider);

            // The game supplies its Android view as a service. The inset listener is attached only
            // on API 28 and later, matching the check inside OnApplyWindowInsets.
            _contentView = (global::Android.Views.View)_game.Services.GetService(typeof(global::Android.Views.View));
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 28) {
                _contentView.SetOnApplyWindowInsetsListener(this);
            }

            SetContentView(_contentView);
            _game.Run();
        }

        // Under SingleInstance, links opened while the game is running arrive here and go to the
        // same GameMain.
        protected override void OnNewIntent(Intent intent)
        {
            var uri = intent?.Data;
            if (uri != null) {
                var attributionUri = new Uri(uri.ToString());
                _game.HandleDeepLink(attributionUri);
            }

            base.OnNewIntent(intent);
        }

        protected override void OnPause()
        {
            base.OnPause();

            // The IronSource SDK is paused and resumed together with the activity.
            Com.Ironsource.Mediationsdk.IronSource.OnPause(this);
        }

        protected override void OnResume()
        {
            Trace.Write(0x6CF16C32);

            base.OnResume();

            Com.Ironsource.Mediationsdk.IronSource.OnResume(this);

            FirebaseRemoteConfigProvider.Instance.Update();
        }

        // Returns the first clipboard item only when it parses as an absolute http or https URI;
        // plain text or another scheme yields null. All the work is synchronous, so the task is
        // already completed when returned.
        private Task<Uri> GetAttributionUriFromClipboard()
        {
            Uri result = null;

            var clipboardManager = (ClipboardManager)GetSystemService(Context.ClipboardService);
            if (clipboardManager.HasPrimaryClip) {
                var clipData = clipboardManager.PrimaryClip;
                if ((clipData != null) && (clipData.ItemCount > 0)) {
                    string text = clipData.GetItemAt(0)?.Text;
                    Uri uri;
                    if ((text != null) && Uri.TryCreate(text, UriKind.Absolute, out uri)) {
                        if ((uri.Scheme == Uri.UriSchemeHttp) || (uri.Scheme == Uri.UriSchemeHttps)) {
                            result = uri;
                        }
                    }
                }
            }

            return Task.FromResult(result);
        }

        // The task completes with true when any result comes back, including a cancel, because
        // OnActivityResult does not check the result code.
        public Task<bool> StartActivityAsync(Intent intent)
        {
            var tcs = new TaskCompletionSource<bool>();

            var requestCode = _nextActivityRequestCode;
            _nextActivityRequestCode++;
            _waitingActivities[requestCode] = tcs;

            StartActivityForResult(intent, requestCode);

            return tcs.Task;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            TaskCompletionSource<bool> tcs;
            if (_waitingActivities.TryGetValue(requestCode, out tcs)) {
                // Request codes not in the dictionary, such as those from activities started
                // elsewhere, are ignored.
                tcs.SetResult(true);
                _waitingActivities.Remove(requestCode);
            }
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            if (e != null) {
                ReportUnhandledException(e.Exception);
            }
        }

        // Sends the trace log and the exception text as Crashlytics log lines, with every %
        // doubled (so "50%" becomes "50%%"). The converted exception then goes to the default
        // uncaught-exception handler if one is set, which treats it as a crash. Otherwise it is
        // recorded as a non-fatal.
        private static void ReportUnhandledException(Exception e)
        {
            if (e == null) {
                return;
            }

            var log = Trace.GetTraceLog();
            if (log != null) {
                FirebaseCrashlytics.Instance.Log(log.Replace("%", "%%"));
            }

            FirebaseCrashlytics.Instance.Log(e.ToString().Replace("%", "%%"));

            var crashlyticsException = CrashlyticsException.FromException(e);
            var uehandler = Java.Lang.Thread.DefaultUncaughtExceptionHandler;
            if (uehandler != null) {
                uehandler.UncaughtException(Java.Lang.Thread.CurrentThread(), crashlyticsException);
            }
            else {
                FirebaseCrashlytics.Instance.RecordException(crashlyticsException);
            }
        }

        // Logs the same lines as ReportUnhandledException but always records a non-fatal;
        // IronSourceAdProvider uses it for SDK errors.
        internal static void ReportException(Exception e)
        {
            if (e == null) {
                return;
            }

            var log = Trace.GetTraceLog();
            if (log != null) {
                FirebaseCrashlytics.Instance.Log(log.Replace("%", "%%"));
            }

            FirebaseCrashlytics.Instance.Log(e.ToString().Replace("%", "%%"));

            var crashlyticsException = CrashlyticsException.FromException(e);
            FirebaseCrashlytics.Instance.RecordException(crashlyticsException);
        }

        private sealed class CrashlyticsException : Java.Lang.Exception
        {
            /// <summary>
            /// Both arguments are required. The given frames replace the Java stack captured by the
            /// base constructor, so the report shows the managed frames.
            /// </summary>
            private CrashlyticsException(string message, StackTraceElement[] stack) : base(message)
            {
                if (message == null) {
                    throw new ArgumentNullException(nameof(message));
                }

                if (stack == null) {
                    throw new ArgumentNullException(nameof(stack));
                }

                this.SetStackTrace(stack);
            }

            /// <summary>
            /// Builds one Java StackTraceElement for each managed frame, in the order
            /// StackTraceInfo lists them, and keeps the original exception's message.
            /// </summary>
            public static CrashlyticsException FromException(Exception e)
            {
                var stackTrace = new List<StackTraceElement>();

                var stackTraceInfo = StackTraceInfo.Create(e);
                foreach (var frameInfo in stackTraceInfo.FrameInfos) {
                    string fileName;
                    if (!string.IsNullOrEmpty(frameInfo.FileName)) {
                        fileName = frameInfo.FileName;
                    }
                    else {
                        // Use the method full name, Crashlytics needs fileName for grouping exception
                        fileName = frameInfo.MethodFullName;
                    }

                    int lineNumber;
                    if (frameInfo.LineNumber > 0) {
                        lineNumber = frameInfo.LineNumber;
                    }
                    else {
                        // Use the IL offset, Crashlytics needs lineNumber for grouping exception
                        lineNumber = frameInfo.Offset;
                    }

                    var stackTraceElement = new StackTraceElement(frameInfo.DeclaringTypeName, frameInfo.MethodName, fileName, lineNumber);
                    stackTrace.Add(stackTraceElement);
                }

                return new CrashlyticsException(e.Message, stackTrace.ToArray());
            }
        }

#region Fullscreen

        // Fullscreen is reapplied whenever the window regains focus, so immersive mode comes back
        // after the activity returns to the foreground.
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            if (hasFocus) {
                SetFullScreen();
            }
        }

        private void SetFullScreen()
        {
            // ImmersiveSticky lets a swipe reveal the system bars briefly, after which they hide
            // again without clearing these flags.
            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky);
        }

        // Reads the cutout from the decor view's root insets rather than from the insets argument,
        // and returns the insets unchanged. When there is no cutout, the game's margin keeps its
        // previous value.
        global::Android.Views.WindowInsets global::Android.Views.View.IOnApplyWindowInsetsListener.OnApplyWindowInsets(global::Android.Views.View v, WindowInsets insets)
        {
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 28) {
                var displayCutout = Window.DecorView.RootWindowInsets.DisplayCutout;
                if (displayCutout != null) {
                    _game.Margin = new Thickness(displayCutout.SafeInsetLeft, displayCutout.SafeInsetTop, displayCutout.SafeInsetRight, displayCutout.SafeInsetBottom);
                }
            }

            return insets;
        }

#endregion
    }
}
