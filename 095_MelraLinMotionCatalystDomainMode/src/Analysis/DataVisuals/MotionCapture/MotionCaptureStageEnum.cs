using System.ComponentModel;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// Values start at 1, so 0 matches no stage. Check casts and unset fields for 0. Description
    /// supplies the display text.
    /// </summary>
    public enum MotionCaptureStageEnum
    {
        /// <summary>
        /// The MotionCaptureModel stage for live processing of recordings.
        /// </summary>
        [Description("Live Processing")]
        LiveProcessing = 1,

        /// <summary>
        /// The MotionCaptureModel stage for processing a recording in playback mode,
        /// typically on the first pass where no legacy keypoint data exists.
        /// </summary>
        [Description("Playback Processing")]
        PlaybackProcessing = 2,

        /// <summary>
        /// The MotionCaptureModel stage for reprocessing a recording in playback mode,
        /// where legacy keypoint data already exists and is being refined or revised.
        /// </summary>
        [Description("Playback Reprocessing")]
        PlaybackReprocessing = 3,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        Stop = 4,
    }
}
