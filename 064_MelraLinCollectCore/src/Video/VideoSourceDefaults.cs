using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Utility class for applying default filter configurations to video sources.
/// Ensures all filters are reset to default values and selectively enabled based on camera type.
/// </summary>
public static class VideoSourceDefaults
{
    /// <summary>
    /// Resets all filters to default values and applies source-specific filter configuration.
    /// </summary>
    /// <param name="videoSource">The video source to configure</param>
    /// <param name="cameraModelName">Optional camera model name for camera-specific settings (e.g., HY-X8M07U-BT)</param>
    /// <exception cref="ArgumentNullException">Thrown when videoSource is null</exception>
    public static void ApplyDefaultFilters(VideoSource videoSource, string? cameraModelName = null)
    {
        // The filter defaults below write into SettingsCommon, so a missing source is rejected
        // before any change is made.
        ArgumentNullException.ThrowIfNull(videoSource);

        // Always reset all filters to their default values first
        ResetAllFilterValues(videoSource);

        // Start with all filters disabled
        DisableAllFilters(videoSource);

        // Apply source-specific default filter configuration
        switch (videoSource.Type)
        {
            // Raw-sensor camera types all share one default filter set; the simulator is listed so
            // that it runs the same pipeline as the native camera.
            case VideoSourceTypeEnum.ProsilicaGigE:
            case VideoSourceTypeEnum.PointGrey:
            case VideoSourceTypeEnum.MVS:
            case VideoSourceTypeEnum.HALCON:
            case VideoSourceTypeEnum.Vimba:
            case VideoSourceTypeEnum.LibCameraNative:
            case VideoSourceTypeEnum.LibCameraSimulator: // Pipeline-equal testing: same filters as LibCameraNative
                ApplyDefaultFiltersForRawBayerCamera(videoSource, cameraModelName);
                break;

            // Files get camera defaults only when they were recorded from a raw-sensor camera,
            // decided by OriginalSourceType.
            case VideoSourceTypeEnum.File:
                ApplyDefaultFiltersForFileSource(videoSource);
                break;

            default:
                // DirectShow, DebugCam, and other unknown sources get no default filters
                // This ensures maximum compatibility and user control
                break;
        }
    }

    /// <summary>
    /// Resets all filter settings to their default values without changing enabled state.
    /// This ensures that filters disabled by default don't retain modified values.
    /// </summary>
    /// <param name="videoSource">The video source to reset</param>
    private static void ResetAllFilterValues(VideoSource videoSource)
    {
        // Reset values for filters that support default constructor reset
        videoSource.SettingsCommon.WhiteBalanceFilterSettings.ResetToDefaults();
        // Values are reset before the enable flags are cleared, so a filter left off still holds
        // defaults if a user later turns it on.
        videoSource.SettingsCommon.GammaFilterSettings.ResetToDefaults();
        videoSource.SettingsCommon.ColorSaturationFilterSettings.ResetToDefaults();
        videoSource.SettingsCommon.DenoiseFilterSettings.ResetToDefaults();
        videoSource.SettingsCommon.DenoiseChromaGuidedFilterSettings.ResetToDefaults();
        videoSource.SettingsCommon.TemporalDenoiseFilterSettings.ResetToDefaults();
        videoSource.SettingsCommon.UnsharpFilterSettings.ResetToDefaults();
        videoSource.SettingsCommon.UnsharpV2FilterSettings.ResetToDefaults();
        videoSource.SettingsCommon.GuidedDetailEnhanceFilterSettings.ResetToDefaults();
        videoSource.SettingsCommon.AdaptiveEdgeAwareSharpenFilterSettings.ResetToDefaults();
        videoSource.SettingsCommon.RawDenoiseGreenGuidedFilterSettings.ResetToDefaults();
        // Demosaic values are reset here, but its Enabled flag is not touched by
        // DisableAllFilters.
        videoSource.SettingsCommon.DemosaicFilterSettings.ResetToDefaults();
        videoSource.SettingsCommon.ColorCorrectionMatrixFilterSettings.ResetToDefaults();
        videoSource.SettingsCommon.LocalToneMapFilterSettings.ResetToDefaults();
    }

    /// <summary>
    /// Disables all available filters on the video source.
    /// </summary>
    /// <param name="videoSource">The video source</param>
    private static void DisableAllFilters(VideoSource videoSource)
    {
        // ToneMap, lens correction, show-edges and Aruco filters are not disabled here, so they
        // keep their current state.
        videoSource.SettingsCommon.WhiteBalanceFilterSettings.Enabled = false;
        videoSource.SettingsCommon.GammaFilterSettings.Enabled = false;
        videoSource.SettingsCommon.ColorSaturationFilterSettings.Enabled = false;
        videoSource.SettingsCommon.DenoiseFilterSettings.Enabled = false;
        videoSource.SettingsCommon.DenoiseChromaGuidedFilterSettings.Enabled = false;
        videoSource.SettingsCommon.TemporalDenoiseFilterSettings.Enabled = false;
        videoSource.SettingsCommon.UnsharpFilterSettings.Enabled = false;
        videoSource.SettingsCommon.UnsharpV2FilterSettings.Enabled = false;
        videoSource.SettingsCommon.GuidedDetailEnhanceFilterSettings.Enabled = false;
        videoSource.SettingsCommon.AdaptiveEdgeAwareSharpenFilterSettings.Enabled = false;
        videoSource.SettingsCommon.RawDenoiseGreenGuidedFilterSettings.Enabled = false;
        videoSource.SettingsCommon.ColorCorrectionMatrixFilterSettings.Enabled = false;
        videoSource.SettingsCommon.LocalToneMapFilterSettings.Enabled = false;
    }

    /// <summary>
    /// Applies default filter configuration for file-based sources.
    /// </summary>
    /// <param name="videoSource">The video source (should be VideoSourceFile type)</param>
    private static void ApplyDefaultFiltersForFileSource(VideoSource videoSource)
    {
        // Only apply camera filters if this file represents a camera source
        if (videoSource.OriginalSourceType is VideoSourceTypeEnum.PointGrey or
            VideoSourceTypeEnum.MVS or
            VideoSourceTypeEnum.LibCameraNative or
            VideoSourceTypeEnum.LibCameraSimulator) // Pipeline-equal testing: same defaults as LibCameraNative
        {
            // File is from a camera, apply camera-like defaults
            ApplyDefaultFiltersForRawBayerCamera(videoSource, videoSource.Originalname);
        }
        // If OriginalSourceType is FILE, DIRECTSHOW, or DEBUGCAM, no filters are enabled
    }

    /// <summary>
    /// Applies default filter configuration for raw Bayer camera sources.
    /// </summary>
    /// <param name="videoSource">The video source (camera-based)</param>
    /// <param name="cameraModelName">Optional camera model name for camera-specific settings</param>
    public static void ApplyDefaultFiltersForRawBayerCamera(VideoSource videoSource, string? cameraModelName = null)
    {
        // This method is public and can be called directly, so the null check is repeated here.
        ArgumentNullException.ThrowIfNull(videoSource);

        // Raw Bayer camera defaults - all filters disabled except:
        // - Denoise (basic noise reduction)
        // - Gamma (proper gamma encoding for raw sensors - required!)
        // - ColorSaturation (lift washed-out Bayer colours)
        // - UnsharpMask (sharpening)
        // - Guided raw-green and chroma denoise

        videoSource.SettingsCommon.DenoiseFilterSettings.Enabled = true;
        videoSource.SettingsCommon.GammaFilterSettings.Enabled = true;
        // Gamma must be enabled for raw sensors, whose linear data looks dark without a transfer
        // curve.
        videoSource.SettingsCommon.GammaFilterSettings.TransferMode = GammaTransferMode.GammaSrgb1of8; // Appropriate for raw Bayer
        videoSource.SettingsCommon.UnsharpFilterSettings.Enabled = true;

        // Bayer sensors combined with a sensor-specific CCM tend to produce
        // slightly desaturated colours.  A light boost (1.2×) restores the
        // intended saturation while staying safely below the neon-colour range.
        videoSource.SettingsCommon.ColorSaturationFilterSettings.Enabled = true;
        // Saturation 1.0 leaves colour unchanged; 1.2 raises it by 20%.
        videoSource.SettingsCommon.ColorSaturationFilterSettings.Saturation = 1.2f;

        // Advanced guided filters: Bayer-green first, then chroma.
        videoSource.SettingsCommon.RawDenoiseGreenGuidedFilterSettings.Enabled = true;
        // The profile is set first, then ApplyProfile copies that profile's tuning values into the
        // settings; the reverse order would apply the old profile.
        videoSource.SettingsCommon.RawDenoiseGreenGuidedFilterSettings.Profile = DenoiseProfile.CleanBayer;
        // Re-apply the bundled numeric tunables for the selected profile.
        videoSource.SettingsCommon.RawDenoiseGreenGuidedFilterSettings.ApplyProfile();

        // Chroma denoise is enabled after green-guided raw denoise, matching the Bayer-green then
        // chroma order.
        videoSource.SettingsCommon.DenoiseChromaGuidedFilterSettings.Enabled = true;
        videoSource.SettingsCommon.DenoiseChromaGuidedFilterSettings.Profile = ChromaDenoiseProfileEnum.Standard;
        videoSource.SettingsCommon.DenoiseChromaGuidedFilterSettings.ApplyProfile();

        // Auto-select sensor type using CameraSensorDatabase lookup. Sets
        // SensorType + Mode=Auto so the CCM picks preset matrices.
        if (!string.IsNullOrEmpty(cameraModelName))
        {
            // CCM is enabled only when a model name is known; without one it stays off after
            // DisableAllFilters.
            ApplyCameraSpecificCcmSettings(videoSource, cameraModelName);
        }
    }

    /// <summary>
    /// Applies camera-specific CCM settings for known camera models.
    /// Auto-detects sensor type using CameraSensorDatabase lookup.
    /// </summary>
    /// <param name="videoSource">The video source</param>
    /// <param name="cameraModelName">The camera model name (e.g., "IMX477", "IMX219")</param>
    /// <returns>True if camera-specific CCM was applied, false if unknown camera</returns>
    public static bool ApplyCameraSpecificCcmSettings(VideoSource videoSource, string cameraModelName)
    {
        ArgumentNullException.ThrowIfNull(videoSource);

        // Any failure in the sensor lookup or in a settings setter is logged and reported as
        // false, so applying defaults never throws from here.
        try
        {
            // Use CameraSensorDatabase lookup for consistent sensor type detection
            if (string.IsNullOrEmpty(cameraModelName))
                return false;

            var sensorType = CameraSensorDatabase.GetSensorType(cameraModelName);
            // An unknown sensor leaves the CCM disabled and untouched.
            if (sensorType == CameraSensorDatabase.SensorType.Unknown)
                return false;

            // Apply CCM with auto-detected sensor type
            videoSource.SettingsCommon.ColorCorrectionMatrixFilterSettings.Enabled = true;
            // Defer CCM-preset choice to the pipeline through Mode=Auto.
            videoSource.SettingsCommon.ColorCorrectionMatrixFilterSettings.Mode = VideoColorCorrectionMatrixFilterSettings.CcmMode.Auto;

            // Set detected sensor type
            videoSource.SettingsCommon.ColorCorrectionMatrixFilterSettings.SensorType = sensorType;

            Log.Video.Info($"Applied Auto CCM for {cameraModelName} ({sensorType} sensor)");
            return true;
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Failed to apply camera-specific CCM settings");
        }

        return false;
    }
}
