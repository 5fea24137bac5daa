namespace MelraLin.Video.Halcon;

/// <summary>
///     Wrapper around frame grabber interface and a string identifier.
///     such as frame grabber name and serial number.
/// </summary>
public readonly struct HalconDeviceIdentifier : IEquatable<HalconDeviceIdentifier>
{
    /// <summary>
    /// The identifier must not be null, because Equals and GetHashCode dereference it.
    /// </summary>
    public HalconDeviceIdentifier(HFrameGrabberInterfaceType interfaceType, string identifier) : this()
    {
        InterfaceType = interfaceType;
        Identifier = identifier;
    }


    /// <summary>
    ///     Device identifier within the frame grabber interface
    /// </summary>
    public string Identifier { get; }

    public HFrameGrabberInterfaceType InterfaceType { get; }

    public override bool Equals(object? other)
    {
        if (other is HalconDeviceIdentifier key) return Equals(key);
        return false;
    }

    public bool Equals(HalconDeviceIdentifier other)
    {
        // String.Equals compares ordinally, so identifiers differing only in case are different
        // devices.
        return InterfaceType.Equals(other.InterfaceType) && Identifier.Equals(other.Identifier);
    }

    public override int GetHashCode()
    {
        // Combines the same two fields that Equals compares, so equal values hash alike.
        return Identifier.GetHashCode() ^ InterfaceType.GetHashCode();
    }

    public override string ToString()
    {
        return InterfaceType + " " + Identifier;
    }
}
