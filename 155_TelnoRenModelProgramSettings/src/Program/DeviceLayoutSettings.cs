/*
 * Settings file that holds every device layout and the ID of the active one. The extension methods
 * find the active layout, either throwing or returning null, and add or replace layouts by
 * DeviceLayoutId. A new instance has an empty list and an ActiveLayoutId of Guid.Empty, so
 * GetActiveLayout throws until a layout with that ID is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace TelnoRen.Model.ProgramSettings.Program
{
   [Serializable]
   public class DeviceLayoutSettings : SettingsFile<DeviceLayoutSettings>
   {
      public DeviceLayoutSettings()
      {
         Layouts = new List<DeviceLayoutSetting>();
         ActiveLayoutId = Guid.Empty;
      }

      public List<DeviceLayoutSetting> Layouts { get; set; }
      public Guid ActiveLayoutId { get; set; }
   }

   public static class DeviceLayoutSettingsExtensionMethods
   {
      [NotNull]
      public static DeviceLayoutSetting GetActiveLayout(this DeviceLayoutSettings deviceLayoutSettings)
      {
         // The query is deferred, so Any and First each run it over the list again.
         var selectedLayout =
            (from layout in deviceLayoutSettings.Layouts
               where layout.DeviceLayoutId == deviceLayoutSettings.ActiveLayoutId
               select layout);

         if (!selectedLayout.Any())
         {
            // The message includes the missing ID, which helps trace which layout was expected.
            throw new DeviceLayoutNotFoundException(string.Format("The device layout with ID '{0}' could not be found", deviceLayoutSettings.ActiveLayoutId));
         }

         // When several layouts share the ID, the first one in list order is returned.
         return selectedLayout.First();
      }

      public static DeviceLayoutSetting TryGetActiveLayout(this DeviceLayoutSettings deviceLayoutSettings)
      {
         var selectedLayout =
            (from layout in deviceLayoutSettings.Layouts
               where layout.DeviceLayoutId == deviceLayoutSettings.ActiveLayoutId
               select layout);

         // Returns null when no layout matches, where GetActiveLayout would throw.
         return selectedLayout.FirstOrDefault();
      }

      /// <summary>
      /// This method checks the if the layout with the given id exists within the layouts.
      /// </summary>
      public static bool Exists(this DeviceLayoutSettings deviceLayoutSettings, Guid layoutId)
      {
         var existingLayout =
            (from layout in deviceLayoutSettings.Layouts
               where layout.DeviceLayoutId == layoutId
               select layout);

         return existingLayout.Any();
      }

      public static void AddOrReplace(this DeviceLayoutSettings deviceLayoutSettings, DeviceLayoutSetting setting)
      {
         // Single inside this branch throws if two layouts share the ID. A replaced layout is
         // removed and the new one is appended at the end, so the list order changes.
         if (Exists(deviceLayoutSettings, setting.DeviceLayoutId))
         {
            var layout = deviceLayoutSettings.Layouts.Single(s => s.DeviceLayoutId == setting.DeviceLayoutId);
            deviceLayoutSettings.Layouts.Remove(layout);
         }

         deviceLayoutSettings.Layouts.Add(setting);
      }

      public static void AddIfNotExists(this DeviceLayoutSettings deviceLayoutSettings, DeviceLayoutSetting setting)
      {
         // An existing layout with the same ID is kept unchanged, and the passed setting is
         // discarded.
         if (Exists(deviceLayoutSettings, setting.DeviceLayoutId))
         {
            return;
         }

         deviceLayoutSettings.Layouts.Add(setting);
      }
   }
}
