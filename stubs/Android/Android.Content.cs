// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res (Xamarin.Android): Context, Intent, the
// clipboard (in memory), shared preferences (a file per name in the user's local application-data folder), and the
// package manager (answers the game assembly's version).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content.PM;
using Android.Content.Res;
using Android.Util;
using Microsoft.Xna.Framework.Graphics;

namespace Android.Content
{
    public class Context
    {
        public const string ClipboardService = "clipboard";

        private static readonly ClipboardManager Clipboard = new ClipboardManager();

        public Context ApplicationContext => App.Application.Context;

        public string PackageName => "com.draritia.matchsolitaire";

        public PackageManager PackageManager { get; } = new PackageManager();

        public Resources Resources { get; } = new Resources();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public object GetSystemService(string name)
        {
            // Only the clipboard service is known here; any other name gives null, where Android
            // returns the platform service for each name it defines.
            return name == ClipboardService ? Clipboard : null;
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // Each call builds a new instance and reads the file again, and the mode is ignored;
            // Android hands back one shared instance per name, so edits made through one are seen
            // by all.
            return new SharedPreferences(name);
        }
    }

    public sealed class ContentResolver
    {
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public sealed class DialogClickEventArgs : EventArgs
    {
    }

    public class Intent
    {
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();
        private string _action;
        private string _type;

        public Intent() { }

        public Intent(string action, Net.Uri uri)
        {
            _action = action;
            Data = uri;
        }

        public Net.Uri Data { get; set; }

        public void SetAction(string action) => _action = action;

        public void SetType(string type) => _type = type;

        public void PutExtra(string name, string value) => _extras[name] = value;

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent { _action = "android.intent.action.CHOOSER" };
            chooser._extras["android.intent.extra.INTENT"] = target;
            return chooser;
        }

        public override string ToString()
        {
            return string.Join(" ", new object[] { _action, Data, _type }.Concat(_extras.Select(e => e.Key + "=" + e.Value)).Where(s => s != null));
        }
    }

    public sealed class ClipboardManager
    {
        public ClipData PrimaryClip { get; set; }

        public bool HasPrimaryClip => PrimaryClip != null;
    }

    public sealed class ClipData
    {
        private readonly Item _item;

        private ClipData(Item item)
        {
            _item = item;
        }

        public int ItemCount => 1;

        public Item GetItemAt(int index) => index == 0 ? _item : null;

        public static ClipData NewPlainText(string label, string text) => new ClipData(new Item { Text = text });

        public sealed class Item
        {
            public string Text { get; internal set; }
        }
    }

    public interface ISharedPreferences : IDisposable
    {
        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        void PutString(string key, string value);

        void Remove(string key);

        bool Commit();
    }

    /// <summary>Keeps the values of one name in a JSON file; edits are written by Commit.</summary>
    internal sealed class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        private static readonly object SyncObject = new object();
        private readonly string _path;
        private readonly Dictionary<string, string> _values;

        internal SharedPreferences(string name)
        {
            _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MatchSolitaire", name + ".json");
            lock (SyncObject)
            {
                _values = File.Exists(_path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_path)) : new Dictionary<string, string>();
            }
        }

        public string GetString(string key, string defValue) => _values.TryGetValue(key, out var value) ? value : defValue;

        /// <summary>
        /// Edit returns the same object here, so PutString and Remove change what GetString sees at
        /// once, before Commit; on Android an editor's changes stay invisible until commit or
        /// apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;

        public void PutString(string key, string value) => _values[key] = value;

        public void Remove(string key) => _values.Remove(key);

        public bool Commit()
        {
            lock (SyncObject)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonSerializer.Serialize(_values));
            }

            return true;
        }

        public void Dispose() { }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        FullSensor = 10,
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        ScreenSize = 0x400,
    }

    public sealed class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The package name and flags are ignored and any name succeeds here, where Android
            // throws NameNotFoundException for a package that is not installed.
            return new PackageInfo { VersionName = typeof(PackageManager).Assembly.GetName().Version.ToString() };
        }
    }

    public sealed class PackageInfo
    {
        public string VersionName { get; internal set; }
    }
}

namespace Android.Content.Res
{
    /// <summary>The display metrics of the desktop's current display mode, at 96 dots per inch.</summary>
    public sealed class Resources
    {
        public DisplayMetrics DisplayMetrics
        {
            get
            {
                var mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                return new DisplayMetrics { WidthPixels = mode.Width, HeightPixels = mode.Height, Xdpi = 96, Ydpi = 96 };
            }
        }
    }
}
