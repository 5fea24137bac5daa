/*
 * Holds the tuning values for baseline calculation as an immutable record with a default for each
 * positional parameter, plus three static presets. Default repeats those defaults exactly, so a
 * record built with no arguments compares equal to it by value.
 */
using System;

namespace MelraLin.Collect.Core.PressurePad
{
	/// <summary>
	/// Parameters controlling how the sensor baseline should be calculated and corrected.
	/// </summary>
	public sealed record BaselineCorrectionParameters(
			BaselineCalculationMethod CalculationMethod = BaselineCalculationMethod.Median,
			double StabilityThreshold = 0.2,
			Boolean AllowNegativeCorrection = false,
			double BaselineOffset = 0,
			int MinSamplesOverride = 0,
			double UnloadedSensorRangeThreshold = 5.0
		)
	{
		public static readonly BaselineCorrectionParameters Default = new BaselineCorrectionParameters (
			CalculationMethod: BaselineCalculationMethod.Median,
			StabilityThreshold: 0.2,
			AllowNegativeCorrection: false,
			BaselineOffset: 0,
			MinSamplesOverride: 0,
			UnloadedSensorRangeThreshold: 5.0
		);

		// Presets for common use cases
		public static readonly BaselineCorrectionParameters Aggressive = new BaselineCorrectionParameters(
			CalculationMethod: BaselineCalculationMethod.Percentile25,
			StabilityThreshold: 0.1,
			AllowNegativeCorrection: true,
			BaselineOffset: 2.0,
			MinSamplesOverride: 100,
			UnloadedSensorRangeThreshold: 3.0
		);

		/// <summary>
		/// From Default through Aggressive to VeryAggressive, the percentile drops (median, 25th,
		/// 10th), StabilityThreshold and UnloadedSensorRangeThreshold shrink, and BaselineOffset
		/// and MinSamplesOverride grow; both aggressive presets allow negative correction.
		/// </summary>
		public static readonly BaselineCorrectionParameters VeryAggressive = new BaselineCorrectionParameters(
			CalculationMethod: BaselineCalculationMethod.Percentile10,
			StabilityThreshold: 0.05,
			AllowNegativeCorrection: true,
			BaselineOffset: 5.0,
			MinSamplesOverride: 150,
			UnloadedSensorRangeThreshold: 2.0
		);
	}
}
