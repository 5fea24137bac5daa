/*
 * Base class for a settings object that is loaded from and saved to an XML file named after its
 * concrete type. Load reads the file under a per-path lock. It falls back to a new default
 * instance when the file is missing or cannot be read, and it remembers the path so that the
 * parameterless Save can write back there. Each successful save raises Saved, which
 * GetSavedObservable and GetReactiveProperty turn into streams of the current instance and of
 * distinct selected values.
 */
#nullable enable
using System;
using System.IO;
using System.Reactive.Linq;
using System.Xml;
using System.Xml.Serialization;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Video;
using TelnoRen.Utilities;

namespace MotionCatalyst.Settings
{
	/// <summary>
	/// The self-referencing constraint lets the static Load methods return the concrete type and
	/// lets Save cast this to T for Saved.
	/// </summary>
	public abstract class SettingsFile<T> : ISettingsSaveable<T>
		where T : SettingsFile<T>, new()
	{
		public IObservable<TProp> GetReactiveProperty<TProp>(Func<T, TProp> selector) =>
			GetSavedObservable().Select(selector).DistinctUntilChanged();

		public IObservable<T> GetSavedObservable() =>
			Observable.FromEvent<T>(h => Saved += h, h => Saved -= h)
				.StartWith(this)
				.Cast<T>();

		public event Action<T>? Saved;

		#region Load

		private string? LoadedFromFilePath { get; set; }

		public static T Load(string filePath, bool throwOnFailure = false)
		{
			ArgumentNullException.ThrowIfNull(filePath);
			try
			{
				// Interning gives every Load and Save on the same path in this process one shared
				// lock object.
				lock (string.Intern($"SettingsFileHelper_{filePath}"))
				{
					if (File.Exists(filePath))
					{
						using var stream = File.OpenRead(filePath);
						var t = Load(stream);
						// Recording the path is what allows the parameterless Save to write back
						// to this file.
						t.LoadedFromFilePath = filePath;
						return t;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Model.Warn(ex, $"Failed to load settings for {typeof(T).Name} in file [{filePath}]. Fallback to default settings.");
				// A missing file skips this block and goes straight to defaults without a warning.
				if (throwOnFailure)
				{
					throw;
				}
			}

			Log.Model.Info($"Creating default settings for {typeof(T).Name}.");
			var s = new T();
			// A default instance also keeps the path, so its first Save creates the file.
			s.LoadedFromFilePath = filePath;
			return s;
		}

		public static T Load(DirectoryInfo settingsDir, bool throwOnFailure = false)
		{
			ArgumentNullException.ThrowIfNull(settingsDir);
			return Load(GetFilePath(settingsDir), throwOnFailure);
		}

		#endregion;

		#region Save

		public void Save()
		{
			if (LoadedFromFilePath == null)
			{
				if (!SettingsFileSettings.DisableLoadedFromFilePathWarning)
				{
					Log.Model.Warn("Skip saving. LoadedFromFilePath is not set. Typically this happens in tests when settings instance was created manually instead of loaded via Load(filePath) and cannot be saved without specifying file path or stream.");
				}
				// Nothing is written, but subscribers are still notified of the current state.
				Saved?.Invoke((T)this);
			}
			else
			{
				Save(LoadedFromFilePath);
			}
		}

		public void Save(string filePath)
		{
			ArgumentNullException.ThrowIfNull(filePath);
			try
			{
				lock (string.Intern($"SettingsFileHelper_{filePath}"))
				{
					// Passes Save(Stream) as the callback that writes the content; any exception
					// is logged here and not rethrown.
					DurableFileWrite.Write(filePath, Save);
				}
			}
			catch (Exception ex)
			{
				Log.Model.Warn(ex, $"Failed to save settings for {GetType().Name} from file [{filePath}].");
			}
		}

		public void Save(Stream stream)
		{
			ArgumentNullException.ThrowIfNull(stream);
			var ser = XmlSerializerFactoryNoThrow.Create(GetType());
			// leaveOpen keeps the stream owned by the caller open after the writers are disposed.
			using (var sw = new StreamWriter(stream, System.Text.Encoding.UTF8, -1, leaveOpen: true))
			using (var xtw = new XmlTextWriter(sw) { Formatting = Formatting.Indented })
			{
				ser.Serialize(xtw, this);
			}

			Saved?.Invoke((T)this);
		}

		#endregion Save

		public static T Load(Stream stream)
		{
			ArgumentNullException.ThrowIfNull(stream);
			var ser = XmlSerializerFactoryNoThrow.Create(typeof(T));
			var settings = (T?)ser.Deserialize(stream);
			if (settings == null)
			{
				throw new SettingsFileDeserializationException($"Unable to deserialize to {typeof(T).Name}.");
			}

			return settings;
		}

		private static string GetFilePath(DirectoryInfo settingsDir)
		{
			ArgumentNullException.ThrowIfNull(settingsDir);
			// For example, GeneralSettings resolves to GeneralSettings.xml directly inside the
			// settings directory.
			return Path.Combine(settingsDir.FullName, $"{typeof(T).Name}.xml");
		}
	}
}
