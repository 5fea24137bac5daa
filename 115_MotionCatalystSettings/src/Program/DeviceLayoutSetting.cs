using System.Xml.Serialization;
using MelraLin.Collect.Core.ForcePlate.Layout;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate;
using UnitsNet;

namespace MotionCatalyst.Settings.Program;

//note that Version 0 is everything up to version 1.2.0 which when serialized is considered a deviceLayout file (i.e. without a version number attribbute at root)
[Serializable]
[XmlType("Layout")]
public class DeviceLayoutSetting : IEquatable<DeviceLayoutSetting>
{
   /// <summary>
   /// Separate from Version, which comes back as 0 when a loaded layout carries no stored version.
   /// </summary>
   public const int LatestVersion = 6;

   public DeviceLayoutSetting()
   {
      // Both lists must stay non-null, because AllLayoutDevices and the AddOrReplace extensions
      // enumerate them without null checks.
      ForcePlates = new();//was original from the legacy code - but was causing us to not serialize forcePlates which WHEN null
      PressurePads = new();
   }

   /// <summary>
   /// user defined - CURRENTLY THERE IS NO USER INTERFACE FOR THIS BUT IT IS EXPOSED IN THE xml file and serialized and available
   /// <para>creates a reference to the plates context</para>
   /// </summary>
   public AngleWrapper Rotation { get; set; }

   //we need the current position, so we can translate the rotated coordinates
   /// <summary>
   /// user defined - CURRENTLY THERE IS NO USER INTERFACE FOR THIS BUT IT IS EXPOSED IN THE xml file and serialized and available
   /// <para>creates a reference to the plates context</para>
   /// </summary>
   public SensorPlatesPositionEnum Position { get; set; }

   /// <summary>
   /// user defined - CURRENTLY THERE IS NO USER INTERFACE FOR THIS BUT IT IS EXPOSED IN THE xml file and serialized and available
   /// <para>this is the Gap setting</para>
   /// </summary>
   public LengthWrapper Gap { get; set; }

   /// <summary>
   /// user defined - CURRENTLY THERE IS NO USER INTERFACE FOR THIS BUT IT IS EXPOSED IN THE xml file and serialized and available
   /// <para>this is the Device Layout ID and the primary context indicator</para>
   /// </summary>
   public Guid DeviceLayoutId { get; set; }

   /// <summary>
   /// user defined - CURRENTLY THERE IS NO USER INTERFACE FOR THIS BUT IT IS EXPOSED IN THE xml file and serialized and available
   /// <para>creates a reference to the plates context</para>
   /// </summary>
   public List<ForcePlateSettings> ForcePlates { get; set; }//NOTE - setting the default of "4" for the list cap causes the serialization code to skip serialization - SO DON"T DO THAT

   /// <summary>
   /// user defined - CURRENTLY THERE IS NO USER INTERFACE FOR THIS BUT IT IS EXPOSED IN THE xml file and serialized and available
   /// <para>creates a reference to the Pressure Pad context</para>
   /// </summary>
   public List<PressurePadSettings> PressurePads { get; set; }//NOTE - setting the default of "4" for the list cap causes the serialization code to skip serialization - SO DON"T DO THAT

   /// <summary>
   /// Force plates come first, then pressure pads. It is recomputed on every call, so it reflects
   /// lists that were replaced later.
   /// </summary>
   public IEnumerable<DeviceSettings> AllLayoutDevices => ForcePlates.Concat<DeviceSettings>(PressurePads);

   /// <summary>
   /// Single throws when no device, or more than one, has a LayoutDeviceId equal to
   /// PlateLayoutOrigin. For example, Guid.Empty with empty lists throws.
   /// </summary>
   public DeviceSettings GetOriginDevice() => AllLayoutDevices.Single(v => v.LayoutDeviceId == PlateLayoutOrigin);

   /// <summary>
   /// user defined - CURRENTLY THERE IS NO USER INTERFACE FOR THIS BUT IT IS EXPOSED IN THE xml file and serialized and available
   /// </summary>
   [XmlAttribute]
   public string? Name { get; set; }

   /// <summary>
   /// "For now" - there are not DeviceSetting Id's hence the hack of the PlateLayoutOrigin being the LayoutDeviceId- this will be revisited once the need for higher resolution at the device-level emerges
   /// </summary>
   public Guid PlateLayoutOrigin { get; set; }

   /// <summary>
   /// Not serialized; stays null until something populates it at runtime.
   /// </summary>
   [XmlIgnore]
   public IPressurePadLayout? PressurePadLayout { get; set; }

   [XmlIgnore]
   public IForcePlateLayout? ForcePlateLayout { get; set; }

   public int Version { get; set; }

   /// <summary>
   /// Runtime-only like the layout objects above, so it is null after loading from XML.
   /// </summary>
   [XmlIgnore]
   public Angle[]? TiltAngles { get; set; }

   /// <summary>
   /// Identity is DeviceLayoutId alone, so two layouts with different plates but the same id are
   /// equal. Layouts.Contains in AddIfNotContains depends on this.
   /// </summary>
   public bool Equals(DeviceLayoutSetting? other)
   {
      if (other is null)
         return false;
      if (ReferenceEquals(this, other))
         return true;
      return DeviceLayoutId.Equals(other.DeviceLayoutId);
   }

   public override bool Equals(object? obj)
   {
      if (obj is null)
         return false;
      if (ReferenceEquals(this, obj))
         return true;
      // The exact type check keeps a subclass instance from equaling a base instance that has the
      // same id.
      if (obj.GetType() != GetType())
         return false;
      return Equals((DeviceLayoutSetting)obj);
   }

   public override int GetHashCode()
   {
      // Hashes only DeviceLayoutId, consistent with Equals. The multiply by 397 does not change
      // which layouts collide.
      return DeviceLayoutId.GetHashCode() * 397;
   }
}
