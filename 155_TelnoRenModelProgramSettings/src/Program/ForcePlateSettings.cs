/*
 * Force plate entry in a device layout. It builds a ForcePlateAddress or a ForcePlateIdentifier
 * from DeviceType together with the stored address or identifier string. Both typed setters write
 * the shared DeviceType, so assigning one also changes the type that the other reports.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using MelraLin.Collect.Core.ForcePlate;
using TelnoRen.Collect.HardwareVersions;

namespace TelnoRen.Model.ProgramSettings.Program
{
   [Serializable]
   public class ForcePlateSettings : DeviceSettings, IEquatable<ForcePlateIdentifier>
   {
      public ForcePlateSettings()
      {
         
      }

      public ForcePlateSettings(string name)
      {
         // A blank or whitespace name leaves Name unset.
         if (!string.IsNullOrWhiteSpace(name))
         {
            this.Name = name;
         }
      }

      [XmlIgnore]
      public ForcePlateAddress Address
      {
         // Builds a new address through the implicit operator on every read.
         get => (ForcePlateAddress)this;
         set
         {
            // Overwrites DeviceType, which Identifier also reads.
            DeviceType = value.Type;
            AddressInternal = value.Address;
         }
      }

      public ForcePlateDeviceType DeviceType { get; set; }

      [XmlIgnore]
      [SuppressMessage("ReSharper", "HeapView.ObjectAllocation.Evident")]
      public ForcePlateIdentifier Identifier
      {
         get => (ForcePlateIdentifier) this;
         set
         {
            // Assigning null resets DeviceType to None and clears IdentifierInternal.
            DeviceType = value?.Type ?? ForcePlateDeviceType.None;
            IdentifierInternal = value?.Identifier;
         }
      }

      public static implicit operator ForcePlateAddress(ForcePlateSettings fpSettings)
      {
         return new ForcePlateAddress(fpSettings.AddressInternal, fpSettings.DeviceType);
      }

      public static implicit operator ForcePlateIdentifier(ForcePlateSettings fpSettings)
      {
         return new ForcePlateIdentifier(fpSettings.IdentifierInternal, fpSettings.DeviceType);
      }

      /// <summary>
      /// Builds an identifier from this entry and lets ForcePlateIdentifier.Equals do the
      /// comparison.
      /// </summary>
      public bool Equals(ForcePlateIdentifier other)
      {
         if (other is null)
         {
            return false;
         }

         return other.Equals((ForcePlateIdentifier)this);
      }
   }
}
