using System.Xml.Serialization;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MotionCatalyst.Settings.Program;

/// <summary>
/// Base for the force plate and pressure pad entries of a layout. LayoutDeviceId is the key for
/// replacement and for origin lookup.
/// </summary>
public abstract class DeviceSettings
{
   /// <summary>
   /// The logical (x, y) anchor for the device - i.e. the origin of the coordinates and circle graphics are generally <see cref="CenterPosition"/>
   /// +/- the <see cref="Anchor"/>.
   /// </summary>
   [XmlIgnore]
   public Length2d Anchor
   {
      // The setter stores meters, and the getter hands those numbers back to Length2d. For
      // example, an X of 25 cm is saved as AnchorX = 0.25.
      get => new(AnchorX, AnchorY);
      set
      {
         AnchorX = value.X.Meters;
         AnchorY = value.Y.Meters;
      }
   }

   /// <summary>
   /// X position of the <see cref="Anchor"/>.
   /// </summary>
   public double AnchorX { get; set; }

   /// <summary>
   /// Y position of the <see cref="Anchor"/>.
   /// </summary>
   public double AnchorY { get; set; }

   /// <summary>
   /// The physical x and y position of the device - not rotated
   /// </summary>
   public Length2dWrapper CenterPosition { get; set; }

   /// <summary>
   /// Stored serial / identifier string. In XML the element name is the type’s short name, so use a unique attribute name (<c>Identifier</c>)
   /// instead of clashing with that element name.
   /// </summary>
   [XmlAttribute("Identifier")]
   public string? IdentifierInternal { get; set; }

   /// <summary>
   /// Stored address string. In XML the element name is the type’s short name, so use a unique attribute name (<c>Address</c>)
   /// instead of clashing with that element name.
   /// </summary>
   [XmlAttribute("Address")]
   public string? AddressInternal { get; set; }

   /// <summary>
   /// Orientation from North 0-360 - i.e. the sensor plates 'Degrees'
   /// </summary>
   public AngleWrapper Orientation { get; set; }

   public string? Name { get; set; }

   /// <summary>
   /// Key used by the AddOrReplace extensions and matched against
   /// DeviceLayoutSetting.PlateLayoutOrigin.
   /// </summary>
   public Guid LayoutDeviceId { get; set; }

   protected DeviceSettings()
   {
   }
}
