using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Filter for performing color correction to correct for color shifts.
/// </summary>
public class VideoColorCorrectionMatrixFilterSettings
{
    /// <summary>
    /// CCM mode selection.
    /// </summary>
    public enum CcmMode
    {
        /// <summary>
        /// Automatic detection based on camera model or sensor type.
        /// </summary>
        Auto,

        /// <summary>
        /// Custom manual configuration.
        /// </summary>
        Custom
    }
    
    /// <summary>
    /// The identity matrix with no offset leaves colors unchanged when Custom mode is used without
    /// editing. It is stored row-major as nine values.
    /// </summary>
    public VideoColorCorrectionMatrixFilterSettings()
    {
        Matrix3x3 = new float[]{ 
            1f, 0f, 0f,
            0f, 1f, 0f,
            0f, 0f, 1f
        };
        // Null means no offset vector is applied, which is different from an array of zeros.
        Offset3 = null;
        ClampOutput = true;
        Mode = CcmMode.Auto;
        SensorType = CameraSensorDatabase.SensorType.Unknown;
    }

    /// <summary>
    /// Filter enable/disable (UI-specific, maps to GpuGraphLifecycleController CcmEnabled property).
    /// </summary>
    public bool Enabled { get; set; }
    
    /// <summary>
    /// CCM mode: Auto or Custom.
    /// </summary>
    public CcmMode Mode { get; set; }
    
    /// <summary>
    /// Sensor type for Auto mode.
    /// </summary>
    public CameraSensorDatabase.SensorType SensorType { get; set; }

    // Technical General Settings
    /// <summary>
    /// 3x3 color correction matrix coefficients for Custom mode.
    /// </summary>
    public float[] Matrix3x3 { get; set; }

    /// <summary>
    /// Optional 3-element offset vector for Custom mode.
    /// </summary>
    public float[]? Offset3 { get; set; }

    /// <summary>
    /// Whether to clamp output values to valid range.
    /// </summary>
    public bool ClampOutput { get; set; }

    /// <summary>
    /// Resets to default settings.
    /// </summary>
    public void ResetToDefaults()
    {
        // A new array is assigned rather than resetting the old one in place, so any caller still
        // holding the previous array keeps its own values.
        Matrix3x3 = new float[]{ 
            1f, 0f, 0f,
            0f, 1f, 0f,
            0f, 0f, 1f
        };
        Offset3 = null;
        ClampOutput = true;
        Mode = CcmMode.Auto;
        SensorType = CameraSensorDatabase.SensorType.Unknown;
    }
}
