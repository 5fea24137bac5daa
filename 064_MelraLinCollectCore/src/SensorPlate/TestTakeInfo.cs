/*
 * Describes one recorded test take: its name, swing type, optional sensor-plate version override
 * and the take file's location. The type supports value equality and custom binary-style
 * serialization. The serialization constructor reads back the same four keys that GetObjectData
 * writes. Equality and hashing both compare the file by its FullName, so two FileInfo instances
 * that point at the same path compare equal.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace MelraLin.Collect.Core.SensorPlate;

[Serializable]
public class TestTakeInfo : IEquatable<TestTakeInfo>, ISerializable
{
    /// <summary>
    /// The name and file must be non-null or this throws ArgumentNullException. A null version
    /// means no override.
    /// </summary>
    public TestTakeInfo(int? overrideSensorPlateVersion, string name, TestTakeSwingType takeSwingType,
        FileInfo takeFilepath)
    {
        OverrideSensorPlateVersion = overrideSensorPlateVersion;
        TakeSwingType = takeSwingType;
        Name = name ?? throw new ArgumentNullException(nameof(name));
        TakeFilepath = takeFilepath ?? throw new ArgumentNullException(nameof(takeFilepath));
    }

    /// <summary>
    /// Restores an instance from the keys written by GetObjectData. A null name becomes an empty
    /// string and a null swing type falls back to Normal.
    /// </summary>
    public TestTakeInfo(SerializationInfo info, StreamingContext context)
    {
        OverrideSensorPlateVersion = (int?)info.GetValue("OverrideSensorPlateVersion", typeof(int?));
        TakeSwingType = (TestTakeSwingType?)info.GetValue("TakeSwingType", typeof(TestTakeSwingType)) ??
                        TestTakeSwingType.Normal;
        Name = (string?)info.GetValue("Name", typeof(string)) ?? string.Empty;
        TakeFilepath = (FileInfo?)(info.GetValue("TakeFilepath", typeof(FileInfo)) ?? string.Empty);
    }

    public string Name { get; }

    public int? OverrideSensorPlateVersion { get; }

    public FileInfo? TakeFilepath { get; }

    public TestTakeSwingType TakeSwingType { get; }

    /// <inheritdoc />
    public bool Equals(TestTakeInfo? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Paths are compared as FullName strings with ordinary string equality, so the comparison
        // is case-sensitive. Both TakeFilepath values are dereferenced without a null check.
        return Name.Equals(other.Name) && OverrideSensorPlateVersion == other.OverrideSensorPlateVersion &&
               TakeFilepath!.FullName.Equals(other.TakeFilepath!.FullName) && TakeSwingType == other.TakeSwingType;
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // The exact runtime types must match, so a derived instance never equals a base instance
        // even when all four fields agree.
        return obj.GetType() == GetType() && Equals((TestTakeInfo)obj);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Hashes the same four fields that Equals compares, using FullName for the file, so equal
        // takes hash alike.
        return HashCode.Combine(Name, OverrideSensorPlateVersion, TakeFilepath?.FullName, TakeSwingType);
    }

    /// <inheritdoc />
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // These key names must stay identical to the ones read in the serialization constructor.
        info.AddValue("Name", Name);
        info.AddValue("OverrideSensorPlateVersion", OverrideSensorPlateVersion);
        info.AddValue("TakeFilepath", TakeFilepath);
        info.AddValue("TakeSwingType", TakeSwingType);
    }
}
