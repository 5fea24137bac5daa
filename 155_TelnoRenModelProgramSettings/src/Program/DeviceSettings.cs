/*
 * Base for devices placed in a layout. The anchor point is stored as two plain doubles in meters
 * so that XML can write it, and the Anchor property converts to and from Length2d. The identifier
 * and address are plain string XML attributes, which derived types turn into typed values.
 */
using System;
using System.Xml.Serialization;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Model.ProgramSettings.Program
{
   public abstract class DeviceSettings
   {
      #region Properties

      [XmlIgnore]
      public Length2d Anchor
      {
         get => new Length2d(AnchorX, AnchorY);
         // Writes meters, so AnchorX and AnchorY always hold meter values.
         set
         {
            AnchorX = value.X.Meters;
            AnchorY = value.Y.Meters;
         }
      }

      public double AnchorX { get; set; }
      public double AnchorY { get; set; }
      public Length2dWrapper CenterPosition { get; set; }

      #region Xml Serializer Hack to allow private interface property

      /// <summary>
      /// This is a hack to allow me to set a private interface property as an attribute
      /// </summary>

      [XmlAttribute("Identifier")]
      public string IdentifierInternal { get; set; }

      [XmlAttribute("Address")]
      public string AddressInternal { get; set; }

      #endregion

      public AngleWrapper Orientation { get; set; }
      public string Name { get; set; }
      public Guid LayoutDeviceId { get; set; }

      #endregion
   }
}
