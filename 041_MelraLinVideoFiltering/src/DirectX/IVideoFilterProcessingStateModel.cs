using MelraLin.Collect.Core.Video;
using MelraLin.Utils;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.CV;
using System.Numerics;
using UnitsNet;

namespace MelraLin.Video.Filtering.DirectX;

/// <summary>
/// Shared state for the filter pipeline, disposed as a unit with its calibration and white-balance
/// members.
/// </summary>
public interface IVideoFilterProcessingStateModel : IDisposable
{
    /// <summary>
    /// Calibration model consulted by the effects that need camera geometry.
    /// </summary>
    public ICameraCalibrationModel CameraCalibrationModel { get; }

    public CalibrationConfig CalibrationConfig { get; }

    /// <summary>
    /// Live raw Bayer white-balance settings. The overlay applies a fresh
    /// copy of this on each frame before mapping; the editor mutates it as
    /// the user picks illuminants, sets Kelvin temperature, or edits the
    /// tint. Survives VS pause/resume and timeline seek so the controls
    /// stay live between playback sessions; resets only on app restart.
    /// </summary>
    public VideoWhiteBalanceFilterSettings RawWhiteBalanceSettings { get; set; }

    /// <summary>
    /// Invoked on the decode thread (after CCT-grid bracketing inside the
    /// white-balance effects) whenever a frame applied new R/G/B gains. The
    /// subscriber decides how to consume it - UI updates hop to the
    /// dispatcher; the VS pipeline just snapshots the latest values for
    /// waveform / shading-map outputs.
    /// </summary>
    public Action<float, int, float, AdaptationSpeed>? OnRawWhiteBalanceGainsUpdated { get; }
}
