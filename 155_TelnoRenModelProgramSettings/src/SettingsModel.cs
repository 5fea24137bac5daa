/*
 * Gathers eleven settings objects behind one model. The parameterless constructor builds them all
 * with defaults, while the directory constructor loads each one from its own file in that
 * directory and then turns on auto-save for hardware settings. Save writes each one in a fixed
 * order. XmlSerializerFactoryNoThrow builds one XmlSerializer per type, caches it, and
 * SettingsFile uses it for every load and save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.ProgramSettings.Capture;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Model.ProgramSettings.Video;

namespace TelnoRen.Model.ProgramSettings
{
   public class SettingsModel : ISettingsModel
   {
      #region Properties

      public CaptureSettings Capture { get; }
      public DebugSettings Debug { get; }
      public GeneralSettings General { get; }
      public GuiSettings Gui { get; }
      public HardwareSettings Hardware { get; }
      public LessonSettings Lesson { get; }
      public MailSettings Mail { get; }
      public NotificationSettings Notifications { get; }
      public VideoCaptureSettings Video { get; }
      public WindowSettings Windows { get; }
      public DeviceLayoutSettings DeviceLayout { get; }

      #endregion

      #region Constructor(s)

      /// <summary>
      /// Instances created here have no loaded path where they derive from SettingsFile, as Video
      /// and DeviceLayout do, so their Save() only logs a warning and raises Saved.
      /// </summary>
      public SettingsModel()
      {
         Debug = new DebugSettings();
         General = new GeneralSettings();
         Hardware = new HardwareSettings();
         Video = new VideoCaptureSettings();
         Capture = new CaptureSettings();
         Mail = new MailSettings();
         Lesson = new LessonSettings();
         Notifications = new NotificationSettings();
         Windows = new WindowSettings();
         Gui = new GuiSettings();
         DeviceLayout = new DeviceLayoutSettings();
      }
      public SettingsModel(DirectoryInfo directory)
      {
         if (directory == null)
         {
            throw new ArgumentNullException(nameof(directory));
         }

         // Video and DeviceLayout go through SettingsFile.Load, which returns defaults when their
         // file is missing or unreadable.
         Debug = DebugSettings.Load(directory);
         General = GeneralSettings.Load(directory);
         Hardware = HardwareSettings.Load(directory);
         Video = VideoCaptureSettings.Load(directory);
         Capture = CaptureSettings.Load(directory);
         Mail = MailSettings.Load(directory);
         Lesson = LessonSettings.Load(directory);
         Notifications = NotificationSettings.Load(directory);
         Windows = WindowSettings.Load(directory);
         Gui = GuiSettings.Load(directory);
         DeviceLayout = DeviceLayoutSettings.Load(directory);
         //enable saving of settings after this line
         Hardware.SetAutoSave();
      }

      #endregion

      #region Methods - Public

      public void SetDefaultSettingsForBranding([NotNull] VelsaNoLicense.LicenseSoftwareBranding branding)
      {
         // HighSpeedArray also enables the jump-off trigger, and every listed branding saves the
         // capture settings.
         switch (branding)
         {
            case VelsaNoLicense.LicenseSoftwareBranding.HighSpeedArray:
               Capture.UseJumpOffTrigger = true;
               Capture.Save();
               return;
            case VelsaNoLicense.LicenseSoftwareBranding.VelsaNoET:
            case VelsaNoLicense.LicenseSoftwareBranding.TelnoRen:
            case VelsaNoLicense.LicenseSoftwareBranding.MelraLinCaptureWork:
            case VelsaNoLicense.LicenseSoftwareBranding.MelraLinCaptureWorkAthleticScreen:
            case VelsaNoLicense.LicenseSoftwareBranding.VelsaNogoMotionTween:
               Capture.Save();
               return;
            default:
               // Any branding not listed throws instead of being ignored.
               throw new ArgumentOutOfRangeException(nameof(branding), branding, null);
         }
      }

      /// <summary>
      /// SettingsFile.Save(path) logs write errors instead of throwing, so a failure in Video or
      /// DeviceLayout does not stop the other saves.
      /// </summary>
      public void Save()
      {
         Debug.Save();
         General.Save();
         Hardware.Save();
         Video.Save();
         Capture.Save();
         Mail.Save();
         Lesson.Save();
         Notifications.Save();
         Windows.Save();
         Gui.Save();
         DeviceLayout.Save();
      }

      #endregion
   }

   /// <summary>
   /// Makes XmlSerializer "avoid raising" the first exception:
   /// http://connect.microsoft.com/VisualStudio/feedback/details/450292/named-xmlserializer-constructor-does-not-retry-the-instance-if-it-was-closed-previously
   ///  use instead of new XmlSerializer(typeof(T))
   /// </summary>
   public static class XmlSerializerFactoryNoThrow
   {
      #region Methods - Static

      /// <summary>
      /// Looks up the cache under SyncRootCache, builds a serializer on a miss while holding a lock
      /// on the Type object, and then stores it. Two threads that miss together each build a
      /// serializer in turn, and the later one overwrites the cache entry.
      /// </summary>
      public static System.Xml.Serialization.XmlSerializer Create(Type type)
      {
         System.Xml.Serialization.XmlSerializer result;

         lock (SyncRootCache)
            if (_cache.TryGetValue(type, out result))
            {
               return result;
            }

         lock (type)
            result = System.Xml.Serialization.XmlSerializer.FromTypes(new[]
            {
               type
            })[0]; //one type, one instance

         lock (SyncRootCache)
            _cache[type] = result;

         return result;
      }

      #endregion

      #region Data

      /// <summary>
      /// Read and written only inside a lock on SyncRootCache.
      /// </summary>
      private static readonly Dictionary<Type, System.Xml.Serialization.XmlSerializer> _cache = new Dictionary<Type, System.Xml.Serialization.XmlSerializer>(); //thread safe type for cache
      private static readonly object SyncRootCache = new object(); //to prevent simultaneous modification of the cache

      #endregion
   }
}
