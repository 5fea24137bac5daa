using System;

using MelraLin.Video.Core;
using MelraLin.Video.Core.Encoding;

using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Settings.VideoEncoding;

/// <summary>
/// Base for encoder profiles; Name is built as the type followed by the profile name, so for GPU
/// and "Intel QuickSync H264" it reads "GPU Intel QuickSync H264".
/// </summary>
public abstract record VideoEncoderProfile : IVideoEncoderProfile
{
    protected VideoEncoderProfile(
        int id,
        string profileName,
        VideoEncoderTypeEnum type,
        IVideoEncoderOptions encoderOptions,
        int priority,
        bool isEnabled = true,
        bool isHidden = false,
        bool? isAlwaysAvailable = null)
    {
        Id = id;
        ProfileName = profileName;
        EncoderOptions = encoderOptions;
        Type = type;
        Name = $"{type} {profileName}";
        Priority = priority;
        IsEnabled = isEnabled;
        IsHidden = isHidden;
        // An explicit value wins; otherwise only CPU encoders count as always available.
        IsAlwaysAvailable = isAlwaysAvailable ?? type == VideoEncoderTypeEnum.CPU;
    }

    public int Priority { get; }
    public int Id { get; }
    public string Name { get; }
    public VideoEncoderTypeEnum Type { get; }
    public string ProfileName { get; }
    public IVideoEncoderOptions EncoderOptions { get; }
    public bool IsEnabled { get; set; }
    
    /// <summary>
    /// When true, this profile is hidden from the UI initially and will be displayed
    /// only when hardware is detected to support the encoding.
    /// </summary>
    public bool IsHidden { get; }
    
    /// <summary>
    /// When true, this profile is always available regardless of driver validation.
    /// This is typically used for CPU/software encoding which always works.
    /// </summary>
    public bool IsAlwaysAvailable { get; }
    
    public EncoderUnavailabilityReason? UnavailabilityReason { get; set; }
    
    /// <summary>
    /// Gets the preferred pixel format for input frames based on the encoder type.
    /// - QSV encoders (h264_qsv, hevc_qsv) need D3D11 pixel format
    /// - All other encoders use BGRA
    /// </summary>
    public ImagePixelFormatEnum GetPreferredPixelFormat()
    {
        if (EncoderOptions is MelraLin.Video.FFmpeg.Encoder.Profiles.FFEncoderOptions ffOptions)
        {
            // Check if this is a QSV encoder (h264_qsv, hevc_qsv)
            if (!string.IsNullOrEmpty(ffOptions.VideoAvCodecName) &&
                ffOptions.VideoAvCodecName.EndsWith("_qsv", StringComparison.OrdinalIgnoreCase))
            {
                return ImagePixelFormatEnum.D3D11;
            }
        }
        
        // Default to BGRA for CPU and other GPU encoders
        return ImagePixelFormatEnum.BGRA;
    }

    /// <summary>
    /// True only for h264_qsv encoders whose failure message matches the known init errors, so the
    /// caller can treat these as unsupported hardware rather than a fault.
    /// </summary>
    public bool IsExpectedHardwareIncompatibility(Exception exception)
    {
        if (!(EncoderOptions is MelraLin.Video.FFmpeg.Encoder.Profiles.FFEncoderOptions ffOptions) ||
            string.IsNullOrEmpty(ffOptions.VideoAvCodecName))
        {
            return false;
        }

        return ffOptions.VideoAvCodecName.Contains("h264_qsv") &&
               (exception.Message.Contains("unsupported (-3)") ||
                exception.Message.Contains("Error initializing an internal MFX session"));
    }
}
