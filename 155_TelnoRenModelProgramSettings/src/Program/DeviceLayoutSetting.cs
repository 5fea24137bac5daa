/*
 * Describes one device layout: its force plates and pressure pads, rotation, name, version and
 * origin device. XmlSerializer writes it as a "Layout" element with Name as an attribute. Equality
 * and hashing depend on DeviceLayoutId alone. The extension methods swap a single device by its
 * LayoutDeviceId and assign a freshly built list to the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace TelnoRen.Model.ProgramSettings.Program
{
   [Serializable]
   [XmlType("Layout")]
   public class DeviceLayoutSetting : IEquatable<DeviceLayoutSetting>
   {
      public const int LatestVersion = 5;

      #region Constructor(s)

      /// <summary>
      /// Both lists start empty so that AllLayoutDevices can concatenate them without a null check.
      /// </summary>
      public DeviceLayoutSetting()
      {
         ForcePlates = new List<ForcePlateSettings>();
         PressurePads = new List<PressurePadSettings>();
      }

      #endregion

      #region Properties

      public AngleWrapper Rotation { get; set; }
      public Guid DeviceLayoutId { get; set; }
      public List<ForcePlateSettings> ForcePlates { get; set; }
      public List<PressurePadSettings> PressurePads { get; set; }

      /// <summary>
      /// Evaluated lazily over the current lists, force plates first and then pads. It is ignored
      /// by XML so devices are not written twice.
      /// </summary>
      [XmlIgnore]
      public IEnumerable<DeviceSettings> AllLayoutDevices => ForcePlates.Concat<DeviceSettings>(PressurePads);

      /// <summary>
      /// Single throws when no device, or more than one device, has a LayoutDeviceId equal to
      /// PlateLayoutOrigin.
      /// </summary>
      public DeviceSettings GetOriginDevice() => AllLayoutDevices.Single(v => v.LayoutDeviceId == PlateLayoutOrigin);

      [XmlAttribute]
      public string Name { get; set; }

      public Guid PlateLayoutOrigin { get; set; }
      public int Version { get; set; }

      #endregion

      #region Methods

      public bool Equals(DeviceLayoutSetting other)
      {
         if (other is null)
         {
            return false;
         }

         if (ReferenceEquals(this, other))
         {
            return true;
         }

         // Devices, name and rotation play no part, so two layouts with the same ID are equal even
         // if their contents differ.
         return DeviceLayoutId.Equals(other.DeviceLayoutId);
      }

      public override bool Equals(object obj)
      {
         if (obj is null)
         {
            return false;
         }

         if (ReferenceEquals(this, obj))
         {
            return true;
         }

         // The exact type check keeps a derived-type instance from being equal to a base instance.
         return obj.GetType() == this.GetType() && Equals((DeviceLayoutSetting)obj);
      }

      public override int GetHashCode()
      {
         // Uses only the ID, which keeps the hash consistent with Equals.
         return DeviceLayoutId.GetHashCode() * 397;
      }

      #endregion
   }


   public static class DeviceLayoutSettingExtensionMethods
   {
      /// <summary>
      /// Drops every pad whose LayoutDeviceId matches, including duplicates, then appends the new
      /// pad at the end, so a replaced pad changes position. The new list is assigned to the
      /// layout, so a caller still holding the old list does not see the change.
      /// </summary>
      public static void AddOrReplace(this DeviceLayoutSetting deviceLayout, PressurePadSettings pressurePad)
      {
         var plates = new List<PressurePadSettings>();
         plates.AddRange(deviceLayout.PressurePads.Where(pad => pad.LayoutDeviceId != pressurePad.LayoutDeviceId));
         plates.Add(pressurePad);

         deviceLayout.PressurePads = plates;
      }

      public static void AddOrReplace(this DeviceLayoutSetting deviceLayout, ForcePlateSettings forcePlate)
      {
         var plates = new List<ForcePlateSettings>();
         plates.AddRange(deviceLayout.ForcePlates.Where(pad => pad.LayoutDeviceId != forcePlate.LayoutDeviceId));
         plates.Add(forcePlate);

         deviceLayout.ForcePlates = plates;
      }

   }
}
