/*
 * Classifies a timeout from first occurrence through to stopping acquisition.
 */
namespace MelraLin.Video.Spinnaker;

internal enum TimeoutOutcome
{
	BelowThreshold = 0,
	FirstTimeout = 1,
	PeriodicWarning = 2,
	ThresholdExceeded = 3,
	StopAcquisition = 4,
}
