/*
 * Immutable set of optional image transformation settings: one property per filter, plus flip,
 * mirror and a free-form custom filter string. Every property is init-only, so a changed setting
 * means a copy made with a with expression, and record equality compares all properties.
 */
using System.Diagnostics;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

/// <summary>
///     class containing all the optional ffmpeg image transformation filters.
/// </summary>
[DebuggerDisplay("Flip={Flip}, Mirror={Mirror}, Rotate={RotateFilter.Transform}, " +
                 "UnsharpFilter={UnsharpFilter.Amount}, Denoise={DenoiseFilter.Amount}, Deinterlace={DeinterlaceFilter.Mode}, " +
                 "ShowEdges={ShowEdges.EdgeDetector}, Gamma={GammaFilter.GammaAmount}")]
public sealed record ImageProcessingTransforms
{
    /// <summary>
    /// Shared instance with every property at its default, so CropFilter, CustomFilter and
    /// LensIntrinsicsCorrectFilter are null and both flags are false.
    /// </summary>
    public static readonly ImageProcessingTransforms Default = new();

    public VideoCropFilter CropFilter { get; init; }
    public string CustomFilter { get; init; }
    public bool CustomFilterOverridesAll { get; init; }
    public VideoDeinterlaceFilter DeinterlaceFilter { get; init; }
    public VideoDenoiseFilter DenoiseFilter { get; init; }
    public bool Flip { get; init; }
    public VideoGammaFilter GammaFilter { get; init; }
    public VideoLensCorrectFilter LensCorrectFilter { get; init; }
    public bool Mirror { get; init; }
    public VideoRotateFilter RotateFilter { get; init; }
    public VideoShowEdgesFilter ShowEdges { get; init; }
    public VideoUnsharpFilter UnsharpFilter { get; init; }

    public LensIntrinsicsCorrectFilter? LensIntrinsicsCorrectFilter { get; init; }
}
