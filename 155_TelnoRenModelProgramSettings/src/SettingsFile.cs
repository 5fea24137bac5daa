/*
 * Base for XML settings files that load from a path, a directory or a stream. Loading from a path
 * remembers that path so that Save() can write back to it. Any failure while reading the file
 * falls back to defaults, and failures while writing to a path are only logged. Path-based loads
 * and saves share a lock for each path string. Saved fires after each stream write and also when
 * Save() skips writing.
 */
using System;
using System.IO;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.ProgramSettings
{
   public class SettingsFileDeserializationException : Exception
   {
      public SettingsFileDeserializationException(string message) : base(message)
      {
      }
   }

   /// <summary>
   /// Process-wide switch that silences the warning Save() logs when no path is known.
   /// </summary>
   public static class SettingsFileSettings
   {
      public static bool DisableLoadedFromFilePathWarning { get; set; }
   }

   /// <summary>
   /// T is the derived type itself, so Load returns that type and the cast (T)this is valid.
   /// </summary>
   public abstract class SettingsFile<T> where T : SettingsFile<T>, new()
   {
      #region Properties

      /// <summary>
      /// Set by Load(string) whether or not the file existed. It stays null for instances made with
      /// new or loaded from a stream.
      /// </summary>
      private string LoadedFromFilePath { get; set; }

      #endregion

      #region Events

      public event Action<T> Saved;

      #endregion

      #region Methods - Static

      public static T Load(string filePath)
      {
         if (filePath == null)
         {
            throw new ArgumentNullException(nameof(filePath));
         }

         try
         {
            // Interning gives the same lock object for equal path strings, so a relative and an
            // absolute spelling of one file lock separately.
            lock (string.Intern("SettingsFileHelper_" + filePath))
            {
               // A missing file falls through to the defaults without logging a warning.
               if (File.Exists(filePath))
               {
                  using (var stream = new FileStream(filePath, FileMode.Open))
                  {
                     var instance = Load(stream);
                     instance.LoadedFromFilePath = filePath;
                     return instance;
                  }
               }
            }
         }
         catch (Exception ex)
         {
            // Any open or deserialization error ends here, and the caller gets defaults with no
            // way to tell that loading failed.
            Log.Model.Warn(ex, $"Failed to load settings for {typeof(T).Name} in file [{filePath}]. Fallback to default settings.");
         }

         Log.Model.Info($"Creating default settings for {typeof(T).Name}.");
         var defaultConfig = new T();
         // Defaults remember the path, so the first Save() creates the file.
         defaultConfig.LoadedFromFilePath = filePath;
         return defaultConfig;
      }

      public static T Load(DirectoryInfo settingsDir)
      {
         if (settingsDir == null)
         {
            throw new ArgumentNullException(nameof
               (settingsDir));
         }

         // The file name is the derived type name plus ".xml", for example
         // "DeviceLayoutSettings.xml" inside the directory.
         var settingsFilePath = GetFilePath(settingsDir);
         return Load(settingsFilePath);
      }

      #endregion

      #region Methods - Public

      public void Save()
      {
         if (LoadedFromFilePath == null)
         {
            if (!SettingsFileSettings.DisableLoadedFromFilePathWarning)
            {
               Log.Model.Warn($"Skip saving. LoadedFromFilePath is not set. Typically this happens in tests when settings instance was created manually instead of loaded via Load(filePath) and cannot be saved without specifying file path or stream.");
            }
            // Subscribers are notified even though nothing was written.
            Saved?.Invoke((T)this);
            return;
         }

         Save(LoadedFromFilePath);
      }

      public void Save(string filePath)
      {
         if (filePath == null)
         {
            throw new ArgumentNullException(nameof(filePath));
         }

         try
         {
            lock (string.Intern("SettingsFileHelper_" + filePath))
            {
               // FileMode.Create creates the file, or truncates it if it already exists.
               using (var stream = new FileStream(filePath, FileMode.Create))
               {
                  Save(stream);
               }
            }
         }
         catch (Exception ex)
         {
            // Errors are logged, not rethrown, and Saved is not raised because Save(stream) did
            // not finish.
            Log.Model.Warn(ex, $"Failed to save settings for {GetType().Name} from file [{filePath}].");
         }
      }

      public void Save(Stream stream)
      {
         if (stream == null)
         {
            throw new ArgumentNullException(nameof(stream));
         }

         // Uses the runtime type so that the derived class's properties are written.
         var serializer = XmlSerializerFactoryNoThrow.Create(GetType());
         serializer.Serialize(stream, this);

         Saved?.Invoke((T)this);
      }

      public static T Load(Stream stream)
      {
         if (stream == null)
         {
            throw new ArgumentNullException(nameof(stream));
         }

         var serializer = XmlSerializerFactoryNoThrow.Create(typeof(T));
         var settings = (T)serializer.Deserialize(stream);

         // Through Load(string), this exception is caught and defaults are returned.
         if (settings == null)
         {
            throw new SettingsFileDeserializationException($"Unable to deserialize to {typeof(T).Name}.");
         }

         return settings;
      }

      #endregion

      #region Methods - Helpers

      private static string GetFilePath(DirectoryInfo settingsDir)
      {
         if (settingsDir == null)
         {
            throw new ArgumentNullException(nameof(settingsDir));
         }

         var fileName = typeof(T).Name + ".xml";
         return Path.Combine(settingsDir.FullName, fileName);
      }

      #endregion
   }
}
