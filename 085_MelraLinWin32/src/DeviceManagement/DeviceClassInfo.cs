using System;
using System.Collections.Generic;

namespace MelraLin.Win32.DeviceManagement;

/// <summary>
/// One Win32 device class: its symbolic name, a description, its class GUID and its kind. Some
/// classes are known under a second GUID as well; Guids holds all of them, the main one first.
/// </summary>
public sealed class DeviceClassInfo
{
    public string Name { get; }
    public string Description { get; }
    public Guid Guid { get; }
    public IReadOnlyList<Guid> Guids { get; }
    public DeviceClassType Type { get; }

    public DeviceClassInfo(string name, string description, Guid guid, DeviceClassType type)
        : this(name, description, new[] { guid }, type)
    {
    }

    public DeviceClassInfo(string name, string description, Guid guid, Guid otherGuid, DeviceClassType type)
        : this(name, description, new[] { guid, otherGuid }, type)
    {
    }

    private DeviceClassInfo(string name, string description, Guid[] guids, DeviceClassType type)
    {
        Name = name;
        Description = description;
        Guid = guids[0];
        Guids = guids;
        Type = type;
    }

    public override string ToString()
    {
        return $"{Name} ({Guid})";
    }
}
