/*
 * Bundles a capture mode, an optional duration in seconds and correction parameters into an
 * immutable record, with factory members that substitute BaselineCorrectionParameters.Default
 * whenever no parameters are given.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;

namespace MelraLin.Collect.Core.PressurePad
{
	public sealed record BaselineConfig(
			BaselineCaptureMode Mode,
			double? DurationSeconds,
			BaselineCorrectionParameters CorrectionParameters
		)
	{
		public static BaselineConfig Auto(double durationSeconds, BaselineCorrectionParameters? cp = null) =>
			new BaselineConfig(BaselineCaptureMode.Auto, durationSeconds, cp ?? BaselineCorrectionParameters.Default);

		/// <summary>
		/// Sets Auto mode with whatever parameters are passed and still falls back to Default on
		/// null; it does not choose the Aggressive preset itself.
		/// </summary>
		public static BaselineConfig AutoAggressive(double durationSeconds, BaselineCorrectionParameters cp) =>
			new BaselineConfig(BaselineCaptureMode.Auto, durationSeconds, cp ?? BaselineCorrectionParameters.Default);

		/// <summary>
		/// Manual and None carry a null duration; only the Auto variants set one.
		/// </summary>
		public static BaselineConfig Manual(BaselineCorrectionParameters? cp = null) =>
			new BaselineConfig(BaselineCaptureMode.Manual, null, cp ?? BaselineCorrectionParameters.Default);

		public static readonly BaselineConfig None =
			new BaselineConfig(BaselineCaptureMode.None, null, BaselineCorrectionParameters.Default);

		/// <summary>
		/// Initialized once, so every read returns the same instance: Auto mode for 2.0 seconds
		/// with Default parameters.
		/// </summary>
		public static BaselineConfig AutoDefault { get; } =
			new BaselineConfig(BaselineCaptureMode.Auto, 2.0, BaselineCorrectionParameters.Default);

		/// <summary>
		/// Gets the correction parameters to use for this baseline configuration.
		/// </summary>
		public BaselineCorrectionParameters GetCorrectionParameters() => CorrectionParameters;
	}
}
