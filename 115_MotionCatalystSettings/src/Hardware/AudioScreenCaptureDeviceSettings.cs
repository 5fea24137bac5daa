/*
 * Holds the screen-capture audio device as two serializable parts, a device type and an identifier
 * string. The XML-ignored DeviceIdentifier property joins them into an identifier and splits one
 * back into them.
 */
namespace MotionCatalyst.Settings.Hardware;

using ReactiveUI;
using MelraLin.Collect.Core.Audio;
using System;
using System.Xml.Serialization;

public sealed class AudioScreenCaptureDeviceSettings : ReactiveObject
{
    public AudioScreenCaptureDeviceSettings()
    {
        this.IsEnabled = true;
    }

    [XmlIgnore]
    public AudioDeviceIdentifier? DeviceIdentifier
    {
        // Reading goes through the implicit operator below, so it yields null whenever
        // IdentifierInternal is null.
        get => this;
        set
        {
            // Assigning null resets DeviceType to 0 and clears IdentifierInternal, so the getter
            // then returns null.
            this.DeviceType = value?.Type ?? 0;
            this.IdentifierInternal = value?.Identifier;
        }
    }

    public AudioDeviceTypeEnum DeviceType { get; set; }

    public string? IdentifierInternal { get; set; }

    public bool IsEnabled { get; set; }

    public static implicit operator AudioDeviceIdentifier?(AudioScreenCaptureDeviceSettings s)
    {
        if (s.IdentifierInternal != null)
        {
            return new AudioDeviceIdentifier(s.IdentifierInternal, s.DeviceType);
        }

        return null;
    }
}
