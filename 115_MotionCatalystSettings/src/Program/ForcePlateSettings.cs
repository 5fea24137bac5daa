using System.Xml.Serialization;
using MelraLin.Collect.Core.ForcePlate;
using TelnoRen.Collect.HardwareVersions;

namespace MotionCatalyst.Settings.Program;

[Serializable]
//WITHOUT THIS, YOU WILL BREAK THE FORCE GRAPHS USING SERIALIZED PLATE COUNTS GREATER THAN 4 - but why??? because it has a constructor that takes an object of the same type- for some reason the XmlSerializer (specifically constructor from XmlSerializer.GetMappingFromTypeLoadIfNeeded > ensureMethodIsDeclaredOnType) uses a mapping
// that calls invokes using [] but we don't have any index based constructors and it invokes the wrong constructor when there are excess model plates (i.e. 5+). When it reads in our DeviceLayoutSetting we get exceptions related to not knowing what do with this constructor.
// Entry point, for instance, is XmlSerializer::GetMappingFromTypeLoadIfNeeded for XmlSerializer::System.Xml.Serialization.XmlSerializer.Deserialize(System.IO.Stream, System.String, System.Xml.Serialization.XmlDeserializationEvents)
//ForcePlateIdentifier is a concrete type so XmlSerializer requires a default constructor. The entire serialized document can go in a wormhole on a deserialize attempt if misaligned. We need to not set the constructor are provide better initial values
public class ForcePlateSettings : DeviceSettings, IEquatable<ForcePlateIdentifier>
{
    public ForcePlateSettings() { }//NOTE - without this you can't serialized due to a 1.2.x legacy serialization scheme that requires a default constructor here for the values in the ForcePlate class

    public ForcePlateSettings(string name)
    {
        // A null or blank name leaves Name unset instead of storing whitespace.
        if (!string.IsNullOrWhiteSpace(name))
        {
            Name = name;
        }
    }

    /// <summary>
    /// Full force-plate address (transport-aware), built from <c>AddressInternal</c> and the
    /// <see cref="TelnoRen.Collect.HardwareVersions.ForcePlateDeviceType"/>.
    /// </summary>
    [XmlIgnore]
    public ForcePlateAddress Address
    {
        // Each read builds a new ForcePlateAddress, so changes to the returned object do not write
        // back. Assign Address to update.
        get => (ForcePlateAddress)this;
        set
        {
            // Assigning an address also overwrites DeviceType, which Identifier shares.
            DeviceType = value.Type;
            AddressInternal = value.Address;
        }
    }

    /// <summary>
    /// User-visible device type of the forceplate.
    /// </summary>
    public ForcePlateDeviceType DeviceType { get; set; }

    /// <summary>
    /// <para>A text name of the forceplate. In addition to plate name, it also contains force plate type and force plate serial number. This is retrieved from a forceplate at run-time.</para>
    /// </summary>
    [XmlIgnore]
    public ForcePlateIdentifier Identifier
    {
        get => (ForcePlateIdentifier)this;
        set
        {
            // A null identifier clears the stored string and resets DeviceType to its default.
            // Because the type is shared, this also affects Address.
            DeviceType = value?.Type ?? default;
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

    public bool Equals(ForcePlateIdentifier? other)
    {
        // Delegates to ForcePlateIdentifier.Equals on a fresh identifier built from the stored
        // string and DeviceType.
        return other is not null && other.Equals((ForcePlateIdentifier)this);
    }
}
