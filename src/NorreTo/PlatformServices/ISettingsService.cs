/*
 * Key-value settings store for bool, int and string values. TryGetValue reports whether a value
 * was found, and values can be removed singly or all at once.
 */
namespace NorreTo.PlatformServices
{
    public interface ISettingsService
    {
        bool TryGetValue(string key, out bool value);

        void SetValue(string key, bool value);

        bool TryGetValue(string key, out int value);

        void SetValue(string key, int value);

        bool TryGetValue(string key, out string value);

        void SetValue(string key, string value);

        void RemoveValue(string key);

        void ClearAllValues();
    }
}
