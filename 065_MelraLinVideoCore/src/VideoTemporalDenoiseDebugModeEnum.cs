/*
 * Debug views for temporal denoising; None is an alias of Off at zero.
 */
namespace MelraLin.Video.Core;

public enum VideoTemporalDenoiseDebugModeEnum
{
    Off,
    MotionGate,
    EdgeGate,
    CombinedGate,
    ClampOverlay,
    BlendFactor,
    Heatmap,
    Gradient,
    HistoryEnvelope,
    None = Off,
}
