using System;
using MelraLin.Video.Core.Encoding;

namespace TelnoRen.Model.Interfaces;

public interface IVideoEncoderProfile
{
    int Id { get; }
    IVideoEncoderOptions EncoderOptions { get; }
    string Name { get; }
    string ProfileName { get; }
    VideoEncoderTypeEnum Type { get; }
    bool IsEnabled { get; set; }
    /// <summary>
    /// The order used when choosing between profiles.
    /// </summary>
    int Priority { get; }
    /// <summary>
    /// Marks a profile that is offered whatever the hardware can do.
    /// </summary>
    bool IsAlwaysAvailable { get; }

    /// <summary>
    /// When true, this profile is not shown to users in the recordings UI.
    /// Used for backward-compatible profiles hidden in favor of a preferred alternative.
    /// </summary>
    bool IsHidden { get; }

    /// <summary>
    /// Set when a prior encode failed with a known hardware incompatibility.
    /// </summary>
    EncoderUnavailabilityReason? UnavailabilityReason { get; set; }

    /// <summary>
    /// Preferred pixel format to feed the encoder to reduce CPU conversion.
    /// </summary>
    MelraLin.Video.Core.ImagePixelFormatEnum GetPreferredPixelFormat();

    /// <summary>
    /// Returns true if the given exception can be expected on this profile's hardware.
    /// Checks whether the exception chain contains a subclass of EncoderHardwareIncompatibilityException
    /// and the profile exposes that kind. Use this to decide whether the exception can be safely
    /// handled by the app for the given hardware, or not.
    /// </summary>
    bool IsExpectedHardwareIncompatibility(Exception exception);
}
