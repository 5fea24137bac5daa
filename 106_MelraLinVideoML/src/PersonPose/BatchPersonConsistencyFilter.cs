/*
 * Smooths a sequence of per-frame person picks so the chosen person stays the same across frames.
 * Apply walks the frames in order, carrying the last confirmed pick. A new pick that overlaps the
 * carried pick enough is accepted. Otherwise the frame's other detections are searched for a
 * better overlap, falling back to the original pick. The returned previous pick can be passed into
 * the next call to continue across batches.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using System;
using System.Collections.Generic;

namespace MelraLin.Video.ML.PersonPose
{
    public static class BatchPersonConsistencyFilter
    {
        private const float DefaultIoUThreshold = 0.3f;

        /// <summary>
        /// allDetectionsPerFrame is indexed by the same frame index as strategyPicks. It is only
        /// read when a pick fails the overlap test.
        /// </summary>
        public static (PersonDetectionResult?[] ConfirmedPicks, PersonDetectionResult? UpdatedPrevious) Apply(
            List<PersonDetectionResult>[] allDetectionsPerFrame,
            PersonDetectionResult?[] strategyPicks,
            PersonDetectionResult? previousConfirmedPick,
            float iouThreshold = DefaultIoUThreshold)
        {
            var confirmedPicks = new PersonDetectionResult?[strategyPicks.Length];
            PersonDetectionResult? currentPrevious = previousConfirmedPick;

            for (int i = 0; i < strategyPicks.Length; i++)
            {
                var strategyPick = strategyPicks[i];

                if (strategyPick == null)
                {
                    confirmedPicks[i] = null;
                    // Keep previous for next frame (don't update)
                    continue;
                }

                // With nothing to compare against, as on the first frame of the first call, the
                // pick is accepted as is.
                if (currentPrevious == null)
                {
                    confirmedPicks[i] = strategyPick;
                    currentPrevious = strategyPick;
                    continue;
                }

                float iou = ComputeIoU(currentPrevious, strategyPick);

                if (iou >= iouThreshold)
                {
                    // Strategy pick matches expected person
                    confirmedPicks[i] = strategyPick;
                    currentPrevious = strategyPick;
                }
                else
                {
                    var bestMatch = FindBestIoUMatch(allDetectionsPerFrame[i], currentPrevious, iouThreshold);
                    if (bestMatch != null)
                    {
                        confirmedPicks[i] = bestMatch;
                        currentPrevious = bestMatch;
                    }
                    else
                    {
                        // No detection beats the threshold, so the strategy pick is kept and
                        // becomes the new reference, letting tracking move to this person.
                        confirmedPicks[i] = strategyPick;
                        currentPrevious = strategyPick;
                    }
                }
            }

            return (confirmedPicks, currentPrevious);
        }

        private static PersonDetectionResult? FindBestIoUMatch(
            List<PersonDetectionResult> candidates,
            PersonDetectionResult reference,
            float iouThreshold)
        {
            PersonDetectionResult? best = null;
            // Starting at the threshold with a strict comparison means a candidate needs IoU above
            // iouThreshold. On ties the earliest candidate wins, and an empty list returns null.
            float bestIoU = iouThreshold;

            foreach (var candidate in candidates)
            {
                float iou = ComputeIoU(reference, candidate);
                if (iou > bestIoU)
                {
                    bestIoU = iou;
                    best = candidate;
                }
            }

            return best;
        }

        public static float ComputeIoU(PersonDetectionResult a, PersonDetectionResult b)
        {
            float xLeft = Math.Max(a.X1, b.X1);
            float yTop = Math.Max(a.Y1, b.Y1);
            float xRight = Math.Min(a.X2, b.X2);
            float yBottom = Math.Min(a.Y2, b.Y2);

            float intersectionWidth = Math.Max(0, xRight - xLeft);
            float intersectionHeight = Math.Max(0, yBottom - yTop);
            float intersection = intersectionWidth * intersectionHeight;

            float areaA = a.Width * a.Height;
            float areaB = b.Width * b.Height;
            float union = areaA + areaB - intersection;

            // Guards the division when both areas are zero. Example: corners (0,0)-(10,10) and
            // (5,5)-(15,15), with matching Width and Height, overlap by 25 over a union of 175,
            // giving IoU 0.14, below the default 0.3.
            if (union <= 0) return 0;
            return intersection / union;
        }
    }
}
