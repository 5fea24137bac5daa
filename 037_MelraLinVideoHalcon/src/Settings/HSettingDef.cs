using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Halcon.Settings;

/// <summary>
/// Describes one camera parameter by key, .NET type and HALCON type. Equality and hashing use only
/// Key, so two definitions with the same key but different types are equal.
/// </summary>
public class HSettingDef : IEquatable<HSettingDef>
{
    /// <summary>
    /// Shared two-value tables for parameters that switch between two states; being arrays, their
    /// elements can still be overwritten by callers.
    /// </summary>
    public static readonly string[] DisableEnable = ["disable", "enable"];
    public static readonly long[] ZeroOne = [0, 1];
    public static readonly long[] OneZero = [1, 0];

    public HSettingDef(
        string key,
        Type? type,
        string? halconType,
        GetKindEnum? getKind = default,
        bool? canSet = default,
        bool isEnabled = false)
    {
        // A null key is rejected here because equality and hashing both depend on it.
        Key = key ?? throw new ArgumentNullException(nameof(key));
        Type = type;
        HalconType = halconType;
        GetKind = getKind;
        CanSet = canSet;
        IsEnabled = isEnabled;
    }

    public string Key { get; private set; }

    public Type? Type { get; private set; }

    public string? HalconType { get; private set; }

    public GetKindEnum? GetKind { get; private set; }

    public bool? CanSet { get; private set; }

    public bool IsEnabled { get; private set; }

    /// <summary>
    /// Create a new instance of <see cref="HSettingDef"/> from a HALCON type.
    /// </summary>
    public static HSettingDef CreateFromHalconType(
        string? halconType,
        string? paramName,
        bool isEnabled = false)
    {
        // With no HALCON type the result is a plain untyped definition; paramName is not checked
        // on this path, so a null name reaches the constructor and throws there.
        if (halconType == null)
            return new HSettingDef(paramName!, null, null, isEnabled: isEnabled);

        ArgumentNullException.ThrowIfNull(paramName);

        var halconTypeLower = halconType.ToLowerInvariant();

        // The lookup key is lower-cased, so "Float" and "float" map to the same .NET type.
        if (!TypeMap.TryGetValue(halconTypeLower, out var type))
        {
            Log.Video.Warn($"Parameter of unsupported type {paramName} {halconTypeLower}");
            // Unknown HALCON types still yield a definition, with a null Type, instead of failing.
            return new HSettingDef(paramName, null, halconType, isEnabled: isEnabled);
        }

        // use reflection to create the correct type, as we
        // dont know the type at compile time.
        return (HSettingDef)Activator.CreateInstance(
            typeof(HSettingDef<>).MakeGenericType(type),
            paramName, halconType, isEnabled)!;
    }

    /// <summary>
    /// Create a new instance of <see cref="HSettingDef"/> from a serialized setting.
    /// </summary>
    public static HSettingDef? CreateFromSerialized(SerializedDeviceSetting serializedSetting)
    {
        HSettingDef? def;

        if (serializedSetting.HalconType != null)
        {
            // the serialized setting is from a halcon device, so we can use the halcon type
            // this is preferred way of creating a setting,
            // as we can then create the correct setting type from it
            def = CreateFromHalconType(serializedSetting.HalconType, serializedSetting.Key, serializedSetting.IsEnabled);
        }
        else if (serializedSetting.NetType != null)
        {
            // the serialized setting is from a device or some other place.
            var settingDefType = typeof(HSettingDef<>).MakeGenericType(serializedSetting.NetType);
            // Uses the (key, halconType, isEnabled) constructor of the generic definition with a
            // null HALCON type, and IsEnabled taken from the serialized setting.
            def = (HSettingDef)Activator.CreateInstance(
                settingDefType,
                serializedSetting.Key, null, serializedSetting.IsEnabled)!;
            if (def == null)
                throw new ArgumentException("Failed to create instance of type")
                    .AddData(settingDefType, "settingDef")
                    .AddData(serializedSetting.Key, nameof(serializedSetting.Key));
        }
        else // it is a custom setting
            return null;

        // if we have overrides, we add them to the setting definition
        def.OverrideDescription = serializedSetting.Description;
        // Override values are copied even when empty, so a setting saved with empty text gets
        // empty overrides rather than null ones.
        def.OverrideLongDescription = serializedSetting.LongDescription;
        def.OverrideDisplayName = serializedSetting.DisplayName;
        def.OverrideCategory = serializedSetting.Category;
        def.OverrideVisibility = serializedSetting.Visibility;
        return def;
    }

    public string? OverrideCategory { get; set; }
    public string? OverrideVisibility { get; set; }
    public string? OverrideDisplayName { get; set; }
    public string? OverrideLongDescription { get; set; }
    public string? OverrideDescription { get; set; }

    
    public override bool Equals(object? other) => Equals(other as HSettingDef);
    /// <summary>
    /// Determines whether the specified <see cref="HSettingDef"/> is equal to the current
    /// <see cref="HSettingDef"/>. Value does not affect equality.
    /// </summary>
    /// <param name="other">The other <see cref="HSettingDef"/> to compare with.</param>
    /// <returns><c>true</c> if the specified <see cref="HSettingDef"/> is equal to the current one; otherwise, <c>false</c>.</returns>
    public bool Equals(HSettingDef? other)
    {
        if (other == null)
            return false;
        
        // Only Key is compared, so a set or dictionary keeps one definition per key whatever its
        // type.
        return Key == other.Key;
    }
    
    public override int GetHashCode() => HashCode.Combine(Key);
    public override string ToString() => Key + " " + (Type?.Name ?? "null");

    /// <summary>
    /// Maps lower-case HALCON type names to .NET types. "mixed" becomes a string array and
    /// "command" becomes Action.
    /// </summary>
    internal static readonly Dictionary<string, Type> TypeMap = new()
    {
        ["float"] = typeof(double),
        ["integer"] = typeof(long),
        ["stringreg"] = typeof(string),
        ["string"] = typeof(string),
        ["mixed"] = typeof(string[]),
        ["enumeration"] = typeof(string),
        ["command"] = typeof(Action),
        ["boolean"] = typeof(bool)
    };
}

/// <summary>
/// Typed definition; Type is always typeof(T).
/// </summary>
public sealed class HSettingDef<T> : HSettingDef
{
    public HSettingDef(string key, string? halconType, bool isEnabled = false)
        : base(key, typeof(T), halconType, isEnabled: isEnabled)
    {
    }

    public static HSettingDef<T> Create(string paramName, GetKindEnum? getKind = null, bool? canSet = false, T[]? possibleValues = null, bool isEnabled = false)
    {
        // canSet defaults to false here, unlike the constructor, so Create builds read-only
        // definitions unless told otherwise.
        return new HSettingDef<T>(paramName, getKind, isEnabled, canSet, possibleValues);
    }
    
    public HSettingDef(string key, GetKindEnum? getKind, bool isEnabled, bool? canSet = default, T[]? possibleValues = default) : base(key, typeof(T), null, getKind, canSet, isEnabled)
    {
        // When set, these values replace the device's value list and also stop a numeric range
        // from being parsed.
        PossibleValues = possibleValues;
    }
    
    public T[]? PossibleValues { get; }

}
