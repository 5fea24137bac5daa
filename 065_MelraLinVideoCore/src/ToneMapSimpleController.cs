/*
 * Converts values between the Simple Tone Map UI and tone map parameters with static, stateless
 * helpers: EV stops to linear multipliers, percentages to 0–1 values, and percentages to a
 * gamma-shaped highlight compression. It also supplies preset and default value tuples, and
 * decides when local tone mapping should switch on.
 */
using MelraLin.Utils.Types;

namespace MelraLin.Video.Core;

/// <summary>
/// Stateless converter layer for the Simple Tone Map UI.
/// </summary>
public sealed class ToneMapSimpleController
{
	/// <summary>
	/// One stop doubles the multiplier: 1 EV gives 2.0, -1 EV gives 0.5.
	/// </summary>
	public static float EvStopsToMultiplier(float evStops) => (float)Math.Pow(2.0, evStops);

	/// <summary>
	/// Zero, negative or NaN input returns 0 EV, since Log2 needs a positive value.
	/// </summary>
	public static float MultiplierToEvStops(float multiplier) => !(multiplier > 0.0f) ? 0.0f : (float)Math.Log2(multiplier);

	public static (float exposureEv, float shadowLift, float highlightCompress, float localContrast) GetPresetValues(
		ToneMapSimplePreset preset)
	{
		// Any preset not listed falls back to the last tuple.
		return preset switch
		{
			ToneMapSimplePreset.IndoorStudio => (0.0f, 15.0f, 10.0f, 20.0f),
			ToneMapSimplePreset.OutdoorDaylight => (-0.3f, 25.0f, 40.0f, 30.0f),
			ToneMapSimplePreset.BacklitSubject => (0.5f, 60.0f, 50.0f, 50.0f),
			ToneMapSimplePreset.MixedLighting => (0.0f, 35.0f, 30.0f, 40.0f),
			ToneMapSimplePreset.HighIsoNoisy => (0.0f, 10.0f, 20.0f, 15.0f),
			_ => (0.0f, 30.0f, 30.0f, 50.0f)
		};
	}

	/// <summary>
	/// Returns non-preset defaults for tone map algorithm props.
	/// </summary>
	public static (float exposureEv, float shadowLift, float highlightCompress, float localContrast, float localToneMapStrength)
		GetDefaultValues()
	{
		return (0.0f, 1.0f, 0.3f, 0.3f, 1.0f);
	}

	public static bool ShouldAutoEnableLocalToneMap(float shadowLift,
		float highlightRecovery,
		float localContrast)
	{
		return shadowLift > 0.0f ||
		       highlightRecovery > 0.0f ||
		       localContrast > 0.0f;
	}

	public static float PercentToNormalized(float percent) => percent / 100.0f;

	public static float NormalizedToPercent(float normalized) => normalized * 100.0f;

	private const float HighlightCurveGamma = 2.5f;

	/// <summary>
	/// Gamma 2.5 keeps low percentages weak: 50% gives about 0.177, and HighlightCompressToPercent
	/// inverts this.
	/// </summary>
	public static float PercentToHighlightCompress(float percent)
	{
		return MathF.Pow(percent / 100.0f, HighlightCurveGamma);
	}

	public static float HighlightCompressToPercent(float highlightCompress)
	{
		return MathF.Pow(highlightCompress, 1.0f / HighlightCurveGamma) * 100.0f;
	}
}
