using System;
using System.Diagnostics;
using Android;
using Android.OS;
using Android.Views;
using Android.App;
using Android.Net;
using Android.Provider;
using Android.Content;
using Android.Content.Res;
using Android.Content.PM;
using Android.Util;
using System.IO.IsolatedStorage;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using static Android.Views.View;

using AndroidApp = global::Android.App.Application;
using static System.Math;

using Microsoft.Xna.Framework;

namespace NorreTo.PlatformServices
{
	/// <summary>
	/// Android implementation of the application identity service.
	/// </summary>
	public sealed class ApplicationIdentityService : IApplicationIdentityService
	{
		/// <summary>
		/// Gets the device description.
		/// </summary>
		/// <value>
		/// A string identifying the manufacturer and model of the device.
		/// </value>
		public String DeviceDescription
		{
			get
			{
				// Invariant culture keeps the text stable across device locales.
				return String.Format(CultureInfo.InvariantCulture,
					"{0} {1}",
					Build.Manufacturer, Build.Model);
			}
		}

		/// <summary>
		/// Gets the operating system.
		/// </summary>
		/// <value>
		/// A string identifying the operating system and version running on the device.
		/// </value>
		public String OperatingSystem
		{
			get
			{
				return String.Format(CultureInfo.InvariantCulture,
					"Android/{0}",
					Build.VERSION.Release);
			}
		}

		/// <summary>
		/// Gets the build version.
		/// </summary>
		/// <value>
		/// A string identifying the version of the application (release revision).
		/// </value>
		public Version BuildVersion
		{
			get
			{
				Version version = new Version(0, 0);

				PackageInfo packageInfo = AndroidApp.Context.ApplicationContext.PackageManager.GetPackageInfo(AndroidApp.Context.ApplicationContext.PackageName, 0);
				if (packageInfo != null)
				{
					// A VersionName that does not parse as a dotted version falls back to 0.0.
					if (!Version.TryParse(packageInfo.VersionName, out version))
					{
						version = new Version(0, 0);
					}
				}

				if (version.Build < 0)
				{
					// Normalize build number of -1 to 0.
					version = new Version(version.Major, version.Minor, 0, 0);
				}
				else if (version.Revision < 0)
				{
					// Normalize revision number of -1 to 0.
					version = new Version(version.Major, version.Minor, version.Build, 0);
				}

				return version;
			}
		}
		/// <summary>
		/// Approximates the type of the device.
		/// This is determined by device screen size.
		/// </summary>
		/// <value>
		/// A DeviceType enumeration value indicating the general type of device.
		/// </value>
		public DeviceType DeviceType
		{
			get
			{
				DeviceType deviceType = DeviceType.Unknown;
				// Any failure reading the display metrics leaves the result Unknown.
				try
				{
					DisplayMetrics metrics = AndroidApp.Context.ApplicationContext.Resources.DisplayMetrics;

					// If the screen diagonal is less than 7", we call it a mobile device.
					float screenHeightInches = (float)metrics.HeightPixels / metrics.Ydpi;
					float screenWidthInches = (float)metrics.WidthPixels / metrics.Xdpi;
					// Uses the diagonal in inches. For example, 1080x1920 at 420 dpi is about 2.57
					// by 4.57 inches, roughly 5.2 inches, so Mobile.
					if (Math.Sqrt(screenHeightInches * screenHeightInches + screenWidthInches * screenWidthInches) < 7.0)
					{
						deviceType = DeviceType.Mobile;
					}
					else
					{
						deviceType = DeviceType.Tablet;
					}
				}
				catch
				{
					// We couldn't figure it out.
				}

				return deviceType;
			}
		}

		/// <summary>
		/// Returns a System.String for diagnostics and logging purposes.
		/// </summary>
		/// <returns>
		/// A System.String in the form:
		/// 	
		/// Build: {1}.{2}.{3}.{4} {0} Device: {5} ({6})
		///
		/// Where:
		///  - {0} is OperatingSystem;
		///  - {1} is BuildVersion.Major;
		///  - {2} is BuildVersion.Minor;
		///  - {3} is BuildVersion.Build;
		///  - {4} is BuildVersion revision;
		///  - {5} is DeviceDescription;
		///  - {6} is DeviceType.
		/// </returns>
		public override String ToString()
		{
			// Read once so all four numbers come from the same Version.
			Version version = this.BuildVersion;
			return String.Format(CultureInfo.InvariantCulture,
				"Build: {1}.{2}.{3}.{4} {0} Device: {5} ({6})",
				this.OperatingSystem,
				version.Major,
				version.Minor,
				version.Build,
				version.Revision,
				this.DeviceDescription,
				this.DeviceType);
		}
	}

	/// <summary>
	/// Internal API wrapper for <see cref="Android.Content.ClipboardManager"/>.
	/// </summary>
	internal static class ClipboardService
	{
		/// <summary>
		/// Gets the text from the clipboard.
		/// </summary>
		/// <returns>The text from the clipboard (or <c>null</c> if no text is available).</returns>
		internal static async Task<string> GetTextAsync()
		{
			string value = null;
			// Runs on a thread-pool thread. The result is captured by the closure and read only
			// after the await completes.
			await Task.Run(() =>
			{
				value = GetText();
			});
			return value;
		}

		private static string GetText()
		{
			string text = null;
			var clipboard = (ClipboardManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService(Context.ClipboardService);
			if (clipboard.HasPrimaryClip)
			{
				ClipData clipData = clipboard.PrimaryClip;
				if (clipData != null && clipData.ItemCount > 0)
				{
					// Only the first clip item is read. An item without text yields null.
					text = clipData.GetItemAt(0)?.Text;
				}
			}
			return text;
		}

		/// <summary>
		/// Sets the text on the clipboard.
		/// </summary>
		/// <param name="text">Text to be set on the clipboard.</param>
		internal static async Task CopyTextAsync(string text)
		{
			await Task.Run(() =>
			{
				CopyText(text);
			});
		}

		private static void CopyText(string text)
		{
			ClipboardManager clipboard = (ClipboardManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService(Context.ClipboardService);
			// "text" is the clip's label, not its content.
			ClipData clip = ClipData.NewPlainText("text", text);
			clipboard.PrimaryClip = clip;
		}
	}

	/// <summary>
	/// Android platform-specific essential services.
	/// </summary>
	public static class DeviceIdentification
	{
		/// <summary>
		/// Android implementation of the PlatformServices.GetDeviceIdenfierForApplication which
		/// builds and returns a unique identifier by hashing a value containing the specified
		/// application name and the Android device identifier.
		/// </summary>
		public static DeviceIdentifier GetDeviceIdentifierForApplication(string applicationName)
		{
			// A missing or empty ID returns null, so callers must handle having no identifier.
			string androidIdentifier = Android.Provider.Settings.System.GetString(AndroidApp.Context.ContentResolver, "android_id");
			if (String.IsNullOrEmpty(androidIdentifier))
			{
				return null;
			}
			else
			{
				// Prefixing the application name gives different apps on the same device different
				// identifiers.
				return DeviceIdentifier.FromSystemUniqueBytes(Encoding.UTF8.GetBytes(applicationName + androidIdentifier));
			}
		}
	}

	/// <summary>
	/// Android implementation of the PlatformServices.IDispatcherService which
	/// invokes actions directly on the calling thread.
	/// </summary>
	public sealed class DispatcherService : IDispatcherService
	{
		/// <summary>
		/// Executes the provided action.
		/// </summary>
		/// <param name="action">
		/// A System.Action to be executed.
		/// </param>
		public void ExecuteOnDispatcherThread(Action action)
		{
			// Runs synchronously on the calling thread. A null action is ignored.
			if (action != null)
			{
				action();
			}
		}
	}

	/// <summary>
	/// Android implementation of the PlatformServices.ISettingsService
	/// which uses a file in IsolatedStorage to store local-only 
	/// application settings.
	/// </summary>
	public sealed class LocalSettingsService : ISettingsService
	{
		#region Static members

		// File name of settings backing file kept in IsolatedStorage.
		private const String SettingsFileName = "settings";

		// Cached settings values.
		private static Dictionary<String, String> _settings;

		// Object to use to synchronize on 
		private static readonly object _syncObject = new object();

		// True when the service has been initialized.
		private static bool _initialized = false;
		#endregion

		#region Constructors

		/// <summary>
		/// Constructs an underlying local settings service.
		/// </summary>
		public LocalSettingsService() { }
		#endregion

		#region Public methods
		/// <summary>
		/// Reads a value from the application local settings storage.
		/// </summary>
		/// <param name="key">The key associated with the value to be read.</param>
		/// <param name="value">(out) The value associated with key, if the value exists.</param>
		/// <returns>
		/// True if a value association with <paramref name="key"/> exists; otherwise, false.
		/// </returns>
		public bool TryGetValue(String key, out String value)
		{
			// Empty and whitespace keys also raise ArgumentNullException.
			if (String.IsNullOrWhiteSpace(key)) { throw new ArgumentNullException("key"); }
			// Cheap check outside the lock; Initialize checks again under the lock.
			if (!_initialized) { Initialize(); }

			bool found;
			lock (_syncObject)
			{
				found = _settings.TryGetValue(key, out value);
			}
			return found;
		}

		/// <summary>
		/// Writes a value to the application local settings storage.
		/// </summary>
		/// <param name="key">The key to associate with the value to be written.</param>
		/// <param name="value">The value to be written; or null to remove the value.</param>
		public void SetValue(String key, String value)
		{
			if (String.IsNullOrWhiteSpace(key)) { throw new ArgumentNullException("key"); }
			if (!_initialized) { Initialize(); }

			lock (_syncObject)
			{
				if (value == null)
				{
					_settings.Remove(key);
				}
				else
				{
					// A newline would split the record across lines in the settings file.
					if (value.Contains("\n"))
					{
						throw new InvalidOperationException("Setting value contains a terminating character.");
					}

					_settings[key] = value;
				}
				// The whole file is rewritten on every change, under the lock so writes never
				// interleave.
				WriteSettings();
			}
		}

		/// <summary>
		/// Removes a value from the application local settings storage.
		/// </summary>
		/// <param name="key">The key associated with the value to be removed.</param>
		public void RemoveValue(String key)
		{
			if (String.IsNullOrWhiteSpace(key)) { throw new ArgumentNullException("key"); }
			if (!_initialized) { Initialize(); }

			lock (_syncObject)
			{
				_settings.Remove(key);
				WriteSettings();
			}
		}

		/// <summary>
		/// Reads a boolean value from the application local settings storage.
		/// </summary>
		/// <param name="key">The key associated with the value to be read.</param>
		/// <param name="value">(out) The value associated with key if the value exists.</param>
		/// <returns>
		/// True if a value association with <paramref name="key"/> exists; otherwise, false.
		/// </returns>
		public bool TryGetValue(String key, out bool value)
		{
			String sv;
			bool found = this.TryGetValue(key, out sv);
			if (found)
			{
				// Only exactly "1" reads as true. Any other stored text is found but reads as
				// false.
				value = sv == "1";
				return found;
			}
			value = false;
			return found;
		}

		/// <summary>
		/// Writes a boolean value to the application local settings storage.
		/// </summary>
		/// <param name="key">The key to associate with the value to be written.</param>
		/// <param name="value">The value to be written.</param>
		public void SetValue(String key, bool value)
		{
			if (value) { this.SetValue(key, "1"); }
			else { this.SetValue(key, "0"); }
		}

		/// <summary>
		/// Reads a 32-bit integer value from the application local settings storage.
		/// </summary>
		/// <param name="key">The key associated with the value to be read.</param>
		/// <param name="value">(out) The value associated with key, if the value exists.</param>
		/// <returns>
		/// True if a value association with <paramref name="key"/> exists; otherwise, false.
		/// </returns>
		public bool TryGetValue(String key, out int value)
		{
			value = 0;
			String sv;
			bool found = this.TryGetValue(key, out sv);
			if (found)
			{
				// Stored text that is not an integer reports not found, with value 0.
				found = Int32.TryParse(sv, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			}
			return found;
		}

		/// <summary>
		/// Writes a 32-bit integer value to the appliction local settings storage.
		/// </summary>
		/// <param name="key">The key to associate with the value to be written.</param>
		/// <param name="value">The value to be written.</param>
		public void SetValue(String key, int value)
		{
			this.SetValue(key, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Clears all values in the application local settings storage.
		/// </summary>
		public void ClearAllValues()
		{
			// Works without Initialize. A later read then loads from the deleted file and starts
			// empty.
			lock (_syncObject)
			{
				if (_settings != null)
				{
					_settings.Clear();
				}

				using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
				{
					if (storage.FileExists(SettingsFileName))
					{
						storage.DeleteFile(SettingsFileName);
					}
				}
			}
		}
		#endregion

		#region Private methods

		private static void Initialize()
		{
			lock (_syncObject)
			{
				if (!_initialized)
				{
					ReadSettings();
					// Set only after a successful read, so if reading throws the next call tries
					// again.
					_initialized = true;
				}
			}
		}

		/// <summary>
		/// File format: one UTF-8 line per setting, key and value separated by a tab.
		/// </summary>
		private static void ReadSettings()
		{
			Dictionary<String, String> newSettings = new Dictionary<string, string>();

			using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
			{
				if (storage.FileExists(SettingsFileName))
				{
					using (var sourceStream = storage.OpenFile(SettingsFileName, FileMode.Open))
					{
						using (var reader = new StreamReader(sourceStream, Encoding.UTF8))
						{
							while (!reader.EndOfStream)
							{
								String line = reader.ReadLine();
								if (!String.IsNullOrWhiteSpace(line))
								{
									// Lines without exactly one tab are skipped. A repeated key
									// keeps its last value.
									String[] record = line.Split(new char[] { '\t' });
									if (record != null && record.Length == 2)
									{
										newSettings[record[0]] = record[1];
									}
								}
							}
						}
					}
				}
			}

			// Replace the value in place in a single atomic transaction.
			_settings = newSettings;
		}

		private static void WriteSettings()
		{
			using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
			{
				// Create truncates any existing file before writing.
				using (var sourceStream = storage.OpenFile(SettingsFileName, FileMode.Create))
				{
					using (var writer = new StreamWriter(sourceStream, Encoding.UTF8))
					{
						foreach (var row in _settings)
						{
							if (row.Value != null)
							{
								if (row.Value.Contains("\n"))
								{
									throw new InvalidOperationException("Setting value contains a terminating character.");
								}

								writer.WriteLine(row.Key + "\t" + row.Value);
							}
						}
					}
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Mobile Services platform implementation of an IRandomSequence which uses
	/// a non-cryptographic RNG.
	/// </summary>
	public sealed class RandomSequenceGenerator : IRandomSequence
	{
		#region Private members

		private uint _index;
		private uint[] _state = new uint[16];
		private bool _allowBias = false;

		/// <summary>
		/// 68 bytes: 16 state words of 4 bytes each, plus 4 bytes for _index at offset 64.
		/// </summary>
		private const Int32 StateSize = 68;

		private const uint GenerateConstant2 = 0xDA442D24;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new random sequence generator with the specified seed.
		/// </summary>
		/// <param name="seed">
		/// The 32-bit integer seed value for the random sequence.
		/// </param>
		/// <param name="allowBias">
		/// Set to true to allow bias in the random sequence, or false to prevent bias.
		/// </param>
		public RandomSequenceGenerator(Int32 seed, Boolean allowBias = false)
		{
			// SHA-512 yields 64 bytes, exactly the 16 state words, so neighbouring seeds give
			// unrelated states.
			var hash = HashSeed(seed);
			for (int i = 0; i < _state.Length; i++)
			{
				_state[i] = ToUInt32(hash, i * 4);
			}
			_index = 0;
			_allowBias = allowBias;
		}

		private byte[] HashSeed(Int32 seed)
		{
			byte[] hash;
			using (var sha512 = new SHA512Managed())
			{
				hash = sha512.ComputeHash(GetBytes(seed));
			}
			return hash;
		}

		/// <summary>
		/// Gets or sets the binary serialized state of the generator.
		/// </summary>
		/// <value>
		/// A byte array containing the serialized state of the generator.
		/// </value>
		public byte[] State
		{
			get
			{
				// Serialized little-endian, with the state words first and then the index.
				var state = new byte[StateSize];
				for (int i = 0; i < _state.Length; i++)
				{
					CopyBytes(_state[i], state, i * 4);
				}
				CopyBytes(_index, state, _state.Length * 4);
				return state;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				// Only a buffer of exactly StateSize bytes is accepted.
				if (value.Length != StateSize)
				{
					throw new ArgumentOutOfRangeException("value");
				}

				for (int i = 0; i < _state.Length; i++)
				{
					_state[i] = ToUInt32(value, i * 4);
				}
				_index = ToUInt32(value, _state.Length * 4);
			}
		}
		#endregion // Constructors

		#region Public members

		/// <summary>
		/// Returns a random number within a specified range.
		/// </summary>
		/// <param name="minValue">The inclusive lower bound of the random number returned.</param>
		/// <param name="maxValue">The exclusive upper bound of the random number returned. <paramref name="maxValue"/> must be greater than or equal to <paramref name="minValue"/>.</param>
		/// <returns>A 32-bit signed integer greater than or equal to <paramref name="minValue"/> and less than <paramref name="maxValue"/>; that is, 
		/// the range of return values includes <paramref name="minValue"/> but not <paramref name="maxValue"/>. If <paramref name="minValue"/> equals <paramref name="maxValue"/>, <paramref name="minValue"/> is returned.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">If <paramref name="minValue"/> is greater than <paramref name="maxValue"/>.</exception>
		public int Next(Int32 minValue, Int32 maxValue)
		{
			if (maxValue < minValue)
			{
				throw new ArgumentOutOfRangeException("maxValue", maxValue, String.Format(CultureInfo.InvariantCulture, "Max value must be greater than or equal to min value ({0}).", minValue));
			}

			if (maxValue == minValue)
			{
				return minValue;
			}

			// Unchecked int subtraction wraps, but the uint cast still gives the true distance.
			// For example, Int32.MinValue to Int32.MaxValue gives 4294967295.
			uint delta = (uint)(maxValue - minValue);

			uint random;
			if (_allowBias)
			{
				random = GetNext();
			}
			else
			{
				// Prevent modulo bias in the range computation by ensuring the number being reduced is uniformly result less than the modulo divisor.
				uint largestMultipleOfDelta = (uint.MaxValue / delta) * delta;
				do
				{
					random = GetNext();

					// Retry until uniform.
				} while (random >= largestMultipleOfDelta);
			}

			// The cast may go negative for large deltas; unchecked addition of minValue wraps it
			// back into range.
			return (Int32)(random % delta) + minValue;
		}

		/// <summary>
		/// Returns a random integer between <see cref="System.Int32.MinValue"/> and <see cref="System.Int32.MaxValue"/>.
		/// </summary>
		/// <returns>A 32-bit signed integer.</returns>
		public Int32 Next()
		{
			// Reinterprets all 32 bits, so negative results are included.
			return (Int32)GetNext();
		}

		/// <summary>
		/// Returns a random floating-point number between <b>0.0</b> and <b>1.0</b>.
		/// </summary>
		/// <returns>A double-precision floating point number between <b>0.0</b> and <b>1.0</b>.</returns>
		public double NextDouble()
		{
			// Since the type double has 53 bits of precision (except subnormals and <1.0)
			//    and System.UInt32.MaxValue has 32, our returned quotient should be 
			//    within the precision margin of the result.
			return (GetNext() / ((double)System.UInt32.MaxValue));
		}

		/// <summary>
		/// Shuffles the specified list by permuting its elements in place using the current
		/// state of the random generator.
		/// </summary>
		/// <typeparam name="T">The type of the elements in the list.</typeparam>
		/// <param name="items">The list to shuffle.</param>
		/// <exception cref="System.ArgumentNullException">If <paramref name="items"/> is null.</exception>
		public void Shuffle<T>(List<T> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			// If no values or only one value specified, no need to shuffle.
			if (items.Count <= 1)
			{
				return;
			}

			// Implement the Fisher-Yates shuffle.
			T swap;
			int swapIndex;
			for (int i = items.Count - 1; i > 0; --i)
			{
				// The upper bound i + 1 includes i itself, so an element may stay in place; this
				// is needed for every order to be equally likely.
				swapIndex = Next(0, i + 1);
				swap = items[i];
				items[i] = items[swapIndex];
				items[swapIndex] = swap;
			}
		}

		/// <summary>
		/// Shuffles the specified array by permuting its elements in place using the current
		/// state of the random generator.
		/// </summary>
		/// <typeparam name="T">The type of the elements in the array.</typeparam>
		/// <param name="items">The array to shuffle.</param>
		/// <exception cref="System.ArgumentNullException">If <paramref name="items"/> is null.</exception>
		public void Shuffle<T>(T[] items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			// If no values or only one value specified, no need to shuffle.
			if (items.Length <= 1)
			{
				return;
			}

			// Implement the Fisher-Yates shuffle.
			T swap;
			int swapIndex;
			for (int i = items.Length - 1; i > 0; --i)
			{
				swapIndex = Next(0, i + 1);
				swap = items[i];
				items[i] = items[swapIndex];
				items[swapIndex] = swap;
			}
		}
		#endregion // Public members

		private uint GetNext()
		{
			uint val1 = _state[_index];
			// Masking with 15 keeps every index within the 16-word state.
			uint val2 = _state[(_index + 13) & 15];
			uint val3 = val1 ^ val2 ^ (val1 << 16) ^ (val2 << 15);
			val2 = _state[(_index + 9) & 15];
			val2 ^= (val2 >> 11);
			val1 = _state[_index] = val3 ^ val2;
			uint val4 = val1 ^ ((val1 << 5) & GenerateConstant2);
			// Adding 15 and masking steps the index back by one, wrapping 0 to 15.
			_index = (_index + 15) & 15;
			val1 = _state[_index];
			_state[_index] = val1 ^ val3 ^ val4 ^ (val1 << 2) ^ (val3 << 18) ^ (val2 << 28);
			return _state[_index];
		}

		#region Private static members

		static byte[] GetBytes(int value)
		{
			// Little-endian on every platform, so a seed hashes the same everywhere.
			return new byte[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
		}

		static UInt32 ToUInt32(byte[] bytes, int startIndex)
		{
			if (bytes == null)
			{
				throw new ArgumentNullException("bytes");
			}

			if (!BitConverter.IsLittleEndian)
			{
				var t = bytes[0];
				bytes[0] = bytes[3];
				bytes[3] = t;
				t = bytes[1];
				bytes[1] = bytes[2];
				bytes[2] = t;
			}

			return BitConverter.ToUInt32(bytes, startIndex);
		}

		static void CopyBytes(UInt32 source, byte[] destination, int destinationIndex)
		{
			// Little-endian, the same layout ToUInt32 reads back.
			destination[destinationIndex] = (byte)(source);
			destination[destinationIndex + 1] = (byte)(source >> 8);
			destination[destinationIndex + 2] = (byte)(source >> 16);
			destination[destinationIndex + 3] = (byte)(source >> 24);
		}
		#endregion
	}

	#region IRandomSequenceService implementation

	/// <summary>
	/// Implementation of the IRandomSequenceService.
	/// </summary>
	public sealed class RandomSequenceService : IRandomSequenceService
	{
		/// <summary>
		/// Creates a new IRandomSequence.
		/// </summary>
		/// <param name="seed">A seed for the random sequence.</param>
		/// <returns>An object that implements the IRandomSequence interface.</returns>
		public IRandomSequence Create(Int32 seed)
		{
			// Uses the default allowBias of false, so ranged results are unbiased.
			return new RandomSequenceGenerator(seed); // use unsafe RNG for performance
		}
	}
	#endregion

	/// <summary>
	/// Timer service implementation for callback-only.
	/// </summary>
	public sealed class TimerService : ITimerService
	{
		/// <summary>
		/// Created a timer that fires at the specified interval.
		/// </summary>
		/// <param name="period">The frequency of execution of the timer callback.</param>
		/// <param name="callback">The callback to invoke at the specified timer interval.</param>
		public IDisposable CreatePeriodicTimer(TimeSpan period, TimerServiceCallback callback)
		{
			return new PeriodicTimer(period, callback);
		}
	}

	/// <summary>
	/// Implementation of a callback-only periodic timer.
	/// </summary>
	public sealed class PeriodicTimer : IDisposable
	{
		private System.Threading.Timer _timer;
		private TimerServiceCallback _callback;

		/// <summary>
		/// Constructs a new periodic timer.
		/// </summary>
		/// <param name="period">The period between fires of the timer.</param>
		/// <param name="callback">The callback action to invoke when the timer fires or ticks.</param>
		public PeriodicTimer(TimeSpan period, TimerServiceCallback callback)
		{
			_callback = callback;
			// Due time equals the period, so the first callback comes after one period, not at
			// once. Callbacks run on thread-pool threads.
			_timer = new System.Threading.Timer(PeriodicTimer_Callback, null, period, period);
		}

		private void PeriodicTimer_Callback(Object state)
		{
			// Read into a local so a concurrent Dispose clearing _callback cannot cause a null
			// call. A callback already in progress may still run after Dispose.
			TimerServiceCallback action = _callback;

			if (action != null) { action(); }
		}

		/// <summary>
		/// Cancels the underlying timer and releases any consumed resources.
		/// </summary>
		public void Dispose()
		{
			// Safe to call more than once.
			System.Threading.Timer timer = _timer;
			if (timer != null)
			{
				timer.Dispose();
				_timer = null;
			}

			_callback = null;
		}
	}

	/// <summary>
	/// Represents a 16-byte device identifier.
	/// </summary>
	public sealed class DeviceIdentifier
	{
		private const Int32 IdentifierStringLength = 16;

		private readonly Byte[] _identifierBytes;

		/// <summary>
		/// Initializes a DeviceIdentifier class using the specified identifier bytes.
		/// </summary>
		/// <param name="identifierBytes">The 16 bytes of the identifier.</param>
		public DeviceIdentifier(Byte[] identifierBytes)
		{
			if (identifierBytes == null) { throw new ArgumentNullException("identifierBytes"); }
			// Must be exactly 16 bytes.
			if (identifierBytes.Length != IdentifierStringLength) { throw new ArgumentOutOfRangeException("identifierBytes"); }

			// Stored by reference, so later changes to the caller's array show through.
			_identifierBytes = identifierBytes;
		}
		/// <summary>
		/// Explictly creates a new random device identifier.
		/// </summary>
		public static DeviceIdentifier CreateRandomDeviceIdentifier()
		{
			return new DeviceIdentifier(Guid.NewGuid().ToByteArray());
		}

		/// <summary>
		/// Creates a DeviceIdentifier using the specified bytes unique to the system.
		/// </summary>
		public static DeviceIdentifier FromSystemUniqueBytes(Byte[] systemUniqueBytes)
		{
			// Null or empty input gives null, not an exception.
			if (systemUniqueBytes == null || systemUniqueBytes.Length == 0) { return null; }

			Byte[] hash;

			using (var sha256 = SHA256.Create())
			{
				hash = sha256.ComputeHash(systemUniqueBytes);
			}

			// Guid.ToString() yields ~x4 memory overhead due to per-character representation,
			// so store results in a packed binary form.
			Byte[] hashID = new Byte[16];
			// Keeps the first 16 of the 32 SHA-256 bytes.
			Array.Copy(hash, hashID, 16);

			return new DeviceIdentifier(hashID);
		}

		/// <summary>
		/// Returns a copy of the device identifier as an array of Bytes.
		/// </summary>
		/// <returns>A copy of the identifier bytes.</returns>
		public Byte[] ToByteArray()
		{
			// Returns a copy so callers cannot change the stored bytes.
			Byte[] copy = new Byte[_identifierBytes.Length];
			Array.Copy(_identifierBytes, copy, copy.Length);
			return copy;
		}

		/// <summary>
		/// Gets a simple string representation of the device identifier.
		/// </summary>
		/// <returns>A string representation of the device identifier.</returns>
		public override String ToString()
		{
			// Hyphen-separated hex pairs, for example "0A-1B-…", 47 characters for 16 bytes.
			return BitConverter.ToString(_identifierBytes);
		}
	}

	/// <summary>
	/// Android platform annex for Service Registry for this SDK.
	/// </summary>
	public sealed class ServiceRegistry
	{
		/// <summary>
		/// Singleton access to the service registry.
		/// </summary>
		public static readonly ServiceRegistry Default = new ServiceRegistry();

		/// <summary>
		/// Private so Default is the only instance.
		/// </summary>
		private ServiceRegistry() { }

		/// <summary>
		/// Gets or sets an instance of ISettingsService constructed to perform local-only settings service.
		/// </summary>
		public ISettingsService LocalSettings { get; set; }

		/// <summary>
		/// Gets or sets an instance of IRandomSequenceService constructed to perform random sequence
		/// creation operations.
		/// </summary>
		public IRandomSequenceService RandomSequence { get; set; }

		/// <summary>
		/// Gets or sets an instance of IDispatcherService used to dispatch calls to the 
		/// platform UI thread.
		/// </summary>
		public IDispatcherService Dispatcher { get; set; }

		/// <summary>
		/// Gets or sets an instance of the IApplicationIdentityService used to programmatically
		/// identify the current platform device.
		/// </summary>
		public IApplicationIdentityService ApplicationIdentity { get; set; }

		/// <summary>
		/// Gets or sets an instance of ITimerService used to invoke callbacks periodic with the
		/// platform.
		/// </summary>
		public ITimerService TimerService { get; set; }
	}
}
