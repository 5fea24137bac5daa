using System.Numerics;

namespace MelraLin.Video.Core;

/// <summary>
/// Local separated-base tone mapping filter.
/// Row texture = Y / B1, where B1 is a local base computed from log-Y or a guided/multiscale
/// smoothing of log-Y. Then Y2 = B1 * R^detailContrast. Chroma is optionally rescaled to preserve
/// color ratios. Profiles are hard-coded presets; Custom exposes every knob.
/// Target use: preserve scene shading (clipped clouds, shadow ramps) while leaving UI/text untouched.
/// </summary>
public sealed record VideoLocalToneMapFilter
{
	/// <summary>
	/// Mode.Disabled is 0, so default(Mode) means off, but new instances start with GuidedBase from
	/// the initializer below.
	/// </summary>
	public enum Mode
	{
		Disabled = 0,
		LogBaseGaussian = 1,
		GuidedBase = 2,
		MultiScaleGaussian = 3,
		BilateralRetinex = 4,
		// Names the video filters' local tone map (041) uses.
		None = Disabled,
		Blur = LogBaseGaussian,
		Guided = GuidedBase,
		MultiScale = MultiScaleGaussian,
	}

	/// <summary>
	/// Custom is 0 and is therefore default(Preset); the summary says only Custom exposes every
	/// knob, while the property below starts at Balanced.
	/// </summary>
	public enum Preset
	{
		Custom = 0,
		Balanced = 1,
		ShadowLift = 2,
		HighlightProtect = 3,
		Strong = 4,
		TexturePreserve = 5,
		Soft = 6
	}

	public Mode Algorithm { get; init; } = Mode.GuidedBase;
	public Preset Profile { get; init; } = Preset.Balanced;

	/// <summary>
	/// The secondary radius defaults to twice the base radius (96 vs 48 px), giving the multiscale
	/// mode a coarser second scale.
	/// </summary>
	public float BaseRadiusPx { get; init; } = 48f;
	public float SecondaryRadiusPx { get; init; } = 96f;
	public float MultiScaleMix { get; init; } = 0.5f;
	public float GuidedEpsilon { get; init; } = 0.01f;

	/// <summary>0..1. Blend between original row and the tone-mapped row.</summary>
	public float Strength { get; init; } = 1.0f;

	/// <summary>
	/// Exponent applied to the detail component (Y / B1). 1.0 = unchanged detail.
	/// Values > 1 increase local contrast; values &lt; 1 smooth detail.
	/// </summary>
	public float DetailContrast { get; init; } = 1.0f;

	/// <summary>Amount of shadow lift (log-space gain). 0 = none.</summary>
	public float ShadowBoost { get; init; } = 0.30f;

	/// <summary>Highlight roll-off strength applied to over-bright base. 0 = none.</summary>
	public float HighlightCompress { get; init; } = 0.30f;

	/// <summary>Log-Y value used as the neutral point. Lower = more shadow region affected.</summary>
	public float MidtonePivot { get; init; } = 0.5f;

	/// <summary>Edge preservation: larger = less tone-mapping across strong luma edges (0..1).</summary>
	public float EdgeStop { get; init; } = 0.25f;

	public float MinLocalGain { get; init; } = 0.5f;
	public float MaxLocalGain { get; init; } = 2.0f;

	/// <summary>1 = preserve original chroma ratio, 0 = chroma follows Y updates.</summary>
	public float ChrominancePreserve { get; init; } = 1.0f;

	public bool OperateOnLuma { get; init; } = true;
	public float LocalVsGlobalBalance { get; init; } = 1.0f;
	/// <summary>
	/// These are the Rec. 709 luma weights, which sum to 1.0; changing them alters which Y the base
	/// and detail split works on.
	/// </summary>
	public Vector3 LumaCoeffs { get; init; } = new(0.2126f, 0.7152f, 0.0722f);
	/// <summary>
	/// There is no initializer, so this starts at the enum's zero value.
	/// </summary>
	public VideoLocalToneMapDebugModeEnum DebugMode { get; init; }

	public float TemporalBlend { get; init; } = 0f;
	public float NoiseFloor { get; init; } = 0.01f;
}
