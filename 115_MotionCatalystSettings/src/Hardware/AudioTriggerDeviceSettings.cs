/*
 * Holds an audio trigger device as a serializable type plus identifier string, with an enabled
 * flag and a trigger threshold. DeviceIdentifier joins and splits these parts the same way the
 * screen-capture settings do.
 */
namespace MotionCatalyst.Settings.Hardware;

using MelraLin.Collect.Core.Audio;
using System;
using System.Xml.Serialization;

public sealed class AudioTriggerDeviceSettings
{
    public AudioTriggerDeviceSettings()
    {
        this.IsEnabled = true;
        // A new instance starts at 0.75 through the get-only DefaultTriggerValue, so XmlSerializer
        // does not write the default itself.
        this.TriggerPercent = this.DefaultTriggerValue;
    }

    public double DefaultTriggerValue => 0.75;

    [XmlIgnore]
    public AudioDeviceIdentifier? DeviceIdentifier
    {
        get => this;
        set
        {
            // Null clears both parts, and the implicit operator then returns null because
            // IdentifierInternal is null.
            this.DeviceType = value?.Type ?? 0;
            this.IdentifierInternal = value?.Identifier;
        }
    }
    public AudioDeviceTypeEnum DeviceType { get; set; }

    public string? IdentifierInternal { get; set; }

    public bool IsEnabled { get; set; }

    public double TriggerPercent { get; set; }

    public static implicit operator AudioDeviceIdentifier?(AudioTriggerDeviceSettings s)
    {
        if (s.IdentifierInternal != null)
        {
            return new AudioDeviceIdentifier(s.IdentifierInternal, s.DeviceType);
        }

        return null;
    }
}
