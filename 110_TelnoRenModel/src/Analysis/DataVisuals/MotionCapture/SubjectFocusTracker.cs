using System;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Types;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture
{
    /// <summary>
    /// Pure tracking state machine that computes subject focus bounding boxes from pose data.
    /// Filters outlier detections by center displacement and size change relative to the last accepted detection.
    /// Stateful — requires repeated calls across frames to track temporal stability.
    /// Call <see cref="Reset"/> when a new track is loaded or when the subject leaves the frame.
    /// </summary>
    public sealed class SubjectFocusTracker
    {
        /// <summary>
        /// Center shift limit as a fraction of the reference box's mean side: a 200x400 box (mean
        /// 300) may move at most 75 units.
        /// </summary>
        private const double MaxCenterDisplacementRatio = 0.25;
        /// <summary>
        /// Width or height may change by at most 50% of the reference, e.g. a width of 200 must
        /// stay between 100 and 300.
        /// </summary>
        private const double MaxSizeChangeRatio = 0.5;
        /// <summary>
        /// After 8 held frames in a row the next box is accepted whatever its size, so a subject
        /// that really moved is picked up again instead of being frozen forever.
        /// </summary>
        private const int MaxConsecutiveRejectedFrames = 8;

        private readonly float _padding;

        private FloatRect? _lastAccepted;
        private int _rejectedFrameCount;

        public SubjectFocusTracker(float padding = 0.2f)
        {
            _padding = padding;
        }

        /// <summary>
        /// Clears all temporal state. Call when a new video/track is loaded.
        /// </summary>
        public void Reset()
        {
            _lastAccepted = null;
            _rejectedFrameCount = 0;
        }

        /// <summary>
        /// Processes a pose frame and returns the tracking result.
        /// Returns <see cref="SubjectFocusAction.Focus"/> with the new rect when accepted,
        /// <see cref="SubjectFocusAction.Hold"/> when an outlier should be held back.
        /// </summary>
        public SubjectFocusResult Track(PoseData poseData)
        {
            var boundingBox = GetPaddedBoundingBox(poseData);
            // No usable detection clears the output but keeps _lastAccepted, so a reappearing
            // subject is still compared to the old box.
            if (boundingBox is not { } newRect)
                return SubjectFocusResult.Clear;

            // The first box after a reset is always accepted because there is nothing to compare
            // against.
            if (_lastAccepted is { } lastRect
                && _rejectedFrameCount < MaxConsecutiveRejectedFrames
                && IsOutlier(newRect, lastRect))
            {
                _rejectedFrameCount++;
                return SubjectFocusResult.Hold; // Hold last good state
            }

            // Any accepted box becomes the new reference and restarts the count of held frames.
            _rejectedFrameCount = 0;
            _lastAccepted = newRect;
            return SubjectFocusResult.Focus(newRect);
        }

        private FloatRect? GetPaddedBoundingBox(PoseData poseData)
        {
            var detections = poseData.PersonPoseResult?.PersonDetectionResults;
            if (detections is null || detections.Count == 0)
                return null;

            // Select highest-confidence detection
            var best = detections.OrderByDescending(d => d.MaxScore).First();

            var imageSize = poseData.ImageSize;

            // Pad outward
            var padX = best.Width * _padding;
            var padY = best.Height * _padding;

            // Clamping to the image bounds can make the box lopsided around the subject near the
            // frame edges.
            var rawX = Math.Max(0f, best.X1 - padX);
            var rawY = Math.Max(0f, best.Y1 - padY);
            var rawRight = Math.Min((float)imageSize.Width, best.X2 + padX);
            var rawBottom = Math.Min((float)imageSize.Height, best.Y2 + padY);

            var width = rawRight - rawX;
            var height = rawBottom - rawY;

            // Reject empty boxes
            if (width <= 0 || height <= 0)
                return null;

            return new FloatRect(rawX, rawY, width, height);
        }

        private static bool IsOutlier(FloatRect newRect, FloatRect reference)
        {
            double newCx = newRect.X + newRect.Width / 2f;
            double newCy = newRect.Y + newRect.Height / 2f;
            double refCx = reference.X + reference.Width / 2f;
            double refCy = reference.Y + reference.Height / 2f;
            var refAvgDim = (reference.Width + reference.Height) / 2.0;

            var centerDelta = Math.Sqrt(Math.Pow(newCx - refCx, 2) + Math.Pow(newCy - refCy, 2));

            // The reference always has positive width and height because only boxes that passed
            // the empty check are stored.
            var widthRatio = Math.Abs(newRect.Width - reference.Width) / reference.Width;
            var heightRatio = Math.Abs(newRect.Height - reference.Height) / reference.Height;
            var sizeChangeRatio = Math.Max(widthRatio, heightRatio);

            return centerDelta > refAvgDim * MaxCenterDisplacementRatio || sizeChangeRatio > MaxSizeChangeRatio;
        }
    }
}
