/*
 * Bundles the detection-skipping strategy, person-selection strategy and two thresholds that
 * configure person-pose detection, with a default for live use. As a record with init-only
 * properties, variants are built with with-expressions. These copy the strategy references, not
 * the strategy objects.
 */
using MelraLin.Video.ML.PersonPose.DetectSkippingStrategies;
using MelraLin.Video.ML.PersonPose.PersonSelectionStrategies;

namespace MelraLin.Video.ML.PersonPose
{
    /// <summary>
    /// DefaultForLive is a single static instance, so every user of it shares the same two strategy
    /// objects.
    /// </summary>
    public sealed record PersonPoseDetectConfig
    {
        /// <summary>
        /// Default config for live pose detection: 70% confidence .
        /// </summary>
        public static readonly PersonPoseDetectConfig DefaultForLive = new PersonPoseDetectConfig(
            new DynamicSkippingDetectionStrategy(0.7f),
            new CenteredPersonSelectionStrategy(),
            0.7f, 0.7f);

        public IDetectionSkippingStrategy DetectionStrategy { get; init; }
        public IPersonSelectionStrategy BboxSelectionStrategy { get; init; }
        public float ScoreCutoff { get; init; }
        public float JointConfidenceThreshold { get; init; }

        public PersonPoseDetectConfig(IDetectionSkippingStrategy DetectionStrategy, IPersonSelectionStrategy BboxSelectionStrategy, float ScoreCutoff = 0.7f, float JointConfidenceThreshold = 0.7f)
        {
            this.DetectionStrategy = DetectionStrategy;
            this.BboxSelectionStrategy = BboxSelectionStrategy;
            this.ScoreCutoff = ScoreCutoff;
            this.JointConfidenceThreshold = JointConfidenceThreshold;
        }

        /// <summary>
        /// Enables positional deconstruction in constructor parameter order, such as var (skip,
        /// select, cutoff, jointThreshold) = config.
        /// </summary>
        public void Deconstruct(out IDetectionSkippingStrategy DetectionStrategy, out IPersonSelectionStrategy BboxSelectionStrategy, out float ScoreCutoff, out float JointConfidenceThreshold)
        {
            DetectionStrategy = this.DetectionStrategy;
            BboxSelectionStrategy = this.BboxSelectionStrategy;
            ScoreCutoff = this.ScoreCutoff;
            JointConfidenceThreshold = this.JointConfidenceThreshold;
        }
    }
}
