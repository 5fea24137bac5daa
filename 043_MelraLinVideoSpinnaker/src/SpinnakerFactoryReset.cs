using MotionCatalyst.Logging;
using SpinnakerNET.GenApi;

namespace MelraLin.Video.Spinnaker;

/// <summary>
/// The configuration that goes into the Default user set, and nothing else.
///
/// The Default user set is what the camera is on at power-up and what FactoryReset restores, so
/// this is the configuration the camera ships from this process. It is never the running one:
/// capture settings are runtime configuration and belong to <see cref="SpinnakerCameraTransportSetup"/>,
/// and persisting them made a <c>--QUIT --FORGET</c> reset leave the camera capturing at the 500
/// microsecond exposure the user had selected (observed on serial 251101217).
/// </summary>
internal static class SpinnakerFactoryReset
{
	/// <summary>
	/// Fraction of the acquisition period an exposure may fill.
	///
	/// Beyond roughly this fraction the exposure extends past the start of the next readout, the
	/// frame budget breaks and the camera drops frames (observed with ExposureTime 7298.15 µs at
	/// the factory 136.0 fps: 99.3% of the period, and the setting was rejected in a loop). The
	/// margin covers the rounding the camera applies when it snaps the value to its own step and
	/// keeps the result well clear of the boundary, because a failing step silently falls back to
	/// the factory profile.
	/// </summary>
	internal const double ReadoutMargin = 0.05;

	/// <summary>
	/// Relative mismatch between the verified node and the frame rate the Default user set asks
	/// for that counts as the two having diverged rather than as rounding.
	///
	/// The working range tracks AcquisitionFrameRate and the rate is still verified node by node,
	/// so this only catches a reset that loaded a set whose frame rate no longer equals the one
	/// this class computed the exposure from.
	/// </summary>
	internal const double FrameRateTolerance = 0.01;

	/// <param name="nodeMap">The camera's node map, used to rehome the exposure below.</param>
	/// <param name="loadDefaultSet">
	/// Loads the Default user set, leaving the camera running it. Injected so the wiring belongs
	/// to the caller and stays testable without the SDK.
	/// </param>
	/// <param name="saveToUserSet">Writes the current configuration into the Default user set.</param>
	internal static void Run(INodeMap nodeMap, Action loadDefaultSet, Action saveToUserSet, ISCLogger logger)
	{
		loadDefaultSet();

		// The factory Default set is the native-full profile at a reduced frame rate with manual
		// exposure, and its exposure is the profile's 1667 µs against an 8088/46 at 46 fps, a
		// period of 21739 µs: 7298.15 µs fits the factory rate and overflows the 735.29 µs
		// readout budget once the rate reaches 1361 µs, so the frame rate was rejected in a loop
		// (observed on serial 251101217). The exposure is rehomed before the set is saved back,
		// so the Default user set carries an exposure that fits the rate it loads with.
		if (nodeMap is not null)
		{
			try
			{
				FitExposureToFrameRate(nodeMap, logger);
			}
			catch (Exception ex)
			{
				logger.Warn(ex, "Could not fit the exposure to the frame rate after loading the Default user set");
			}
		}

		// Saved even when fitting failed or nodeMap was null. In that case the Default set keeps
		// whatever exposure it loaded with.
		saveToUserSet();
	}

	/// <summary>
	/// Moves the exposure into the range the current frame rate leaves over ReadoutMargin at the
	/// top, by reading both back from the camera rather than from assumptions.
	///
	/// An exposure inside the range the working set already enforces (zero, or below 1361 µs at
	/// the factory rate) is untouched, and the working set's own range tracking would rehome any
	/// value this leaves out, so doing nothing in that case loses nothing.
	/// </summary>
	private static void FitExposureToFrameRate(INodeMap nodeMap, ISCLogger logger)
	{
		// A manual exposure is what the user asked for, except at a value that simply cannot fit
		// the frame rate the Default user set loads with, where the class rehomes it below.
		var exposureAuto = nodeMap.GetNode<IEnum>("ExposureAuto");
		// Auto exposure is switched off first so that the value written below is the one the set
		// keeps. If the node or its Off entry is missing, nothing changes here.
		if (exposureAuto is not null && exposureAuto.IsWritable)
		{
			var off = exposureAuto.GetEntryByName("Off");
			if (off is not null && off.IsAvailable)
			{
				exposureAuto.Value = off.Symbolic;
			}
		}

		var frameRateNode = nodeMap.GetNode<IFloat>("AcquisitionFrameRate");
		var exposureNode = nodeMap.GetNode<IFloat>("ExposureTime");
		// A zero or negative rate is rejected here, because the limit below divides by it.
		if (frameRateNode is null || !frameRateNode.IsReadable || frameRateNode.Value <= 0 ||
			exposureNode is null || !exposureNode.IsWritable)
		{
			logger.Warn("The Default user set was loaded, but its exposure could not be fitted to the frame rate");
			return;
		}

		var frameRate = frameRateNode.Value;
		// Longest exposure that leaves ReadoutMargin of the period free. At 136.0 fps the period
		// is 7352.94 µs and the limit is 6985.29 µs.
		var exposureLimit = 1_000_000.0 / frameRate * (1 - ReadoutMargin);
		// Math.Min only ever lowers the exposure. The clamp keeps it inside the node's own range,
		// and a node range whose Min exceeds Max makes Math.Clamp throw, which Run catches.
		var exposure = Math.Clamp(Math.Min(exposureNode.Value, exposureLimit), exposureNode.Min, exposureNode.Max);
		exposureNode.Value = exposure;

		var resultingFrameRateNode = nodeMap.GetNode<IFloat>("AcquisitionResultingFrameRate");
		if (resultingFrameRateNode is null || !resultingFrameRateNode.IsReadable)
		{
			logger.Info($"Default user set: exposure {exposure:F0} µs, manual, at {frameRate:F1} fps requested");
			return;
		}

		var resultingFrameRate = resultingFrameRateNode.Value;
		// With the 1% tolerance at 136.0 fps, a resulting rate from 134.64 to 137.36 fps counts as
		// a match.
		if (Math.Abs(resultingFrameRate - frameRate) > frameRate * FrameRateTolerance)
		{
			logger.Warn($"Default user set: exposure {exposure:F0} µs, manual, but the camera runs at {resultingFrameRate:F1} fps, not the {frameRate:F1} fps requested");
			return;
		}

		logger.Info($"Default user set: exposure {exposure:F0} µs, manual, {resultingFrameRate:F1} fps of the {frameRate:F1} fps requested");
	}
}
