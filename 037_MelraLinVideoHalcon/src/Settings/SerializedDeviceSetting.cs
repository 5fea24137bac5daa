/*
 * Turns a live HALCON setting, or a stored device setting, into a flat read-only record of key,
 * types, value and display texts, and converts it back into a stored device setting. A second
 * record does the same for open settings with their override flag. Reading the live value is the
 * one step allowed to fail, and a failure leaves the value null.
 */
using System.Diagnostics;
using System.Text.Json.Serialization;
using MelraLin.Video.Core;

namespace MelraLin.Video.Halcon.Settings;

/// <summary>
/// POCO serializable class for <see cref="HSetting"/>. Contains enough data for
/// putting back the <see cref="HSetting"/>  into a dictionary. (IEnabledable API dictionaries).
/// Also has an <see cref="ToVideoSourceSetting"/> method to revert back
/// to <see cref="VideoSourceSettingsHalcon.DeviceSetting"/> for reloading settings on the device.
/// </summary>
[DebuggerDisplay("Key={Key}, Value={Value}")]
public sealed class SerializedDeviceSetting
{
    public SerializedDeviceSetting(HSetting hSetting)
    {
        Key = hSetting.Def.Key;
        HalconType = hSetting.Def.HalconType;
        NetType = hSetting.Def.Type;
        // Only a readable setting is queried. A read that throws or returns an empty tuple leaves
        // Value null.
        if (hSetting.CanRead.Value)
        {
            try
            {
                var v = hSetting.RawValue;
                if (v is { Length: > 0 })
                {
                    // Stores the tuple's O accessor, not the HTuple itself.
                    Value = v.O;
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }
        else
            Value = null;

        // Missing texts become empty strings, so this constructor never leaves them null. The
        // other constructor copies them as given.
        DisplayName = hSetting.Displayname ?? string.Empty;
        Category = hSetting.Category ?? string.Empty;
        // Visibility is stored as the text form of its current value.
        Visibility = hSetting.Visibility.Value.ToString();
        Description = hSetting.Description ?? string.Empty;
        LongDescription = hSetting.LongDescription ?? string.Empty;
        IsEnabled = hSetting.IsEnabled.Value;
    }

    /// <summary>
    /// Copies a stored device setting field by field, the inverse of ToVideoSourceSetting.
    /// </summary>
    public SerializedDeviceSetting(VideoSourceSettingsHalcon.DeviceSetting hSetting)
    {
        Key = hSetting.Key;
        HalconType = hSetting.HalconType;
        NetType = hSetting.NetType;
        Value = hSetting.Value;
        DisplayName = hSetting.DisplayName;
        Category = hSetting.Category;
        Visibility = hSetting.Visibility;
        Description = hSetting.Description;
        LongDescription = hSetting.LongDescription;
        IsEnabled = hSetting.IsEnabled;
    }

    public object? Value { get; }
    public string Key { get; }
    public string? HalconType { get; }
    public Type? NetType { get; }
    public string DisplayName { get; }
    public string Category { get; }
    public string Visibility { get; }
    public string Description { get; }
    public string LongDescription { get; }
    public bool IsEnabled { get; }

    public VideoSourceSettingsHalcon.DeviceSetting ToVideoSourceSetting() =>
        new VideoSourceSettingsHalcon.DeviceSetting(Key)
        {
            Value = Value,
            HalconType = HalconType,
            NetType = NetType,
            DisplayName = DisplayName,
            Category = Category,
            Visibility = Visibility,
            Description = Description,
            LongDescription = LongDescription,
            IsEnabled = IsEnabled
        };
}

public sealed class SerializedOpenSetting
{
    public SerializedOpenSetting(VideoSourceSettingsHalcon.OpenSetting openSetting)
    {
        Key = openSetting.Key;
        Value = openSetting.Value;
        DoOverride = openSetting.DoOverride;
        IsGeneric = openSetting.IsGeneric;
    }
    
    /// <summary>
    /// Takes the current value and override flag as they are now; later changes are not followed.
    /// </summary>
    public SerializedOpenSetting(HSettingOpenBase openSetting, bool isGeneric = false)
    {
        Key = openSetting.Def.Key;
        Value = openSetting.Value.Value;
        DoOverride = openSetting.DoOverride.Value;
        IsGeneric = isGeneric;
    }

    /// <summary>
    /// IsGeneric is the only settable field. It comes from the caller, since the open setting does
    /// not hold it.
    /// </summary>
    public bool IsGeneric { get; set; }
    public string Key { get; }
    public object? Value { get; }
    public bool DoOverride { get; }
    public VideoSourceSettingsHalcon.OpenSetting ToVideoSourceSetting() =>
        new()
        {
            Key = Key, Value = Value, DoOverride = DoOverride, IsGeneric = IsGeneric
        };
}
