/*
 * Stores byte values under string keys in a named, private Android shared-preferences file, held
 * as Base64 text. Each call opens the preferences anew. Writes and removals commit before
 * returning.
 */
using System;
using Android.App;
using Android.Content;

namespace NorreTo.KeyChain
{
	public sealed class KeyChain
	{
		private string _resourceName;

		public KeyChain(string serviceName)
		{
			if (serviceName == null)
				throw new ArgumentNullException("serviceName");

			_resourceName = serviceName;
		}

		/// <summary>
		/// The service name passed to the constructor picks the preferences file.
		/// </summary>
		private ISharedPreferences GetSharedPreferences()
		{
			return Application.Context.GetSharedPreferences(_resourceName, FileCreationMode.Private);
		}

		public void SetValue(string key, byte[] value)
		{
			// Passing null deletes the key instead of storing it.
			if (value == null)
			{
				RemoveValue(key);
				return;
			}

			// Preferences hold strings, so bytes are Base64-encoded, for example { 1, 2, 3 }
			// becomes "AQID".
			string strValue = GetString(value);

			using (ISharedPreferences sharedPreferences = GetSharedPreferences())
			using (ISharedPreferencesEditor editor = sharedPreferences.Edit())
			{
				editor.PutString(key, strValue);
		        editor.Commit();
			}
		}

		public bool TryGetValue(string key, out byte[] value)
		{
			value = null;

			using (ISharedPreferences sharedPreferences = GetSharedPreferences())
			{
				// A missing key yields null, which GetBytes passes through, so TryGetValue returns
				// false.
				string strValue = sharedPreferences.GetString(key, null);

				value = GetBytes(strValue);
			}

			return value != null;
		}

		public void RemoveValue(string key)
		{
			using (ISharedPreferences sharedPreferences = GetSharedPreferences())
			using (ISharedPreferencesEditor editor = sharedPreferences.Edit())
			{
				editor.Remove(key);
		        editor.Commit();
			}
		}

		string GetString(byte[] value)
		{
			if (value == null)
				return null;

			return Convert.ToBase64String(value);
		}

		byte[] GetBytes(string value)
		{
			if (value == null)
				return null;

			// Convert.FromBase64String throws a FormatException if the stored text is not valid
			// Base64.
			return Convert.FromBase64String(value);
		}
	}
}
