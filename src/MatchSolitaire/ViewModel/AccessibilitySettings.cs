/*
 * Reports whether the user has shortened or turned off animations, reading the system animator
 * duration scale once and caching the answer until Reset clears it.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace MatchSolitaire.ViewModel
{
    public sealed class AccessibilitySettings
    {
        private bool? _prefersReducedMotion;

        public static AccessibilitySettings Instance = new AccessibilitySettings();

        private AccessibilitySettings()
        { }

        /// <summary>
        /// A scale below 1, such as 0 or 0.5, counts as reduced motion, and a missing setting
        /// defaults to 1. Before API 17 the value is read from System settings instead of Global,
        /// and any exception caches false.
        /// </summary>
        public bool PrefersReducedMotion
             // Respect "Remove animations" preference
        {
            get
            {
                if (!_prefersReducedMotion.HasValue)
                {
                    try
                    {
                        ContentResolver contentResolver = Application.Context.ContentResolver;
                        if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
                            _prefersReducedMotion = global::Android.Provider.Settings.Global.GetFloat(contentResolver, global::Android.Provider.Settings.Global.AnimatorDurationScale, 1) < 1;
                        else
                            _prefersReducedMotion = global::Android.Provider.Settings.System.GetFloat(contentResolver, global::Android.Provider.Settings.System.AnimatorDurationScale, 1) < 1;
                    }
                    catch (Exception)
                    {
                        _prefersReducedMotion = false;
                    }
                }
                return _prefersReducedMotion.Value;
            }
        }

        /// <summary>
        /// Clears the cached value so the next read queries the setting again.
        /// </summary>
        internal void Reset()
        {
            _prefersReducedMotion = null;
        }
    }
}
