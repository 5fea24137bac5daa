/*
 * Turns batched detector output into per-image lists of person detections. Each image's slice of
 * the flat box and score buffers is filtered by score and box size and shifted by that image's
 * resized-rectangle offset. The survivors are then sorted by score, trimmed to preTopK and reduced
 * by greedy class-agnostic non-maximum suppression. PersonDetectionResult.CreateWithScaling maps
 * what remains using the resized and original sizes. Images are processed independently, and no
 * state outlives a call.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Person;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.Video.ML.Person
{
    public static class PoseUtils
    {
        /// <summary>
        /// dets holds four floats per detection (xmin, ymin, xmax, ymax) and labels holds one score
        /// per detection, both packed image after image with numDetectionsPerBatch entries each.
        /// originalSizes sets the batch size, so resizedRect needs at least as many entries. Every
        /// image gets a list, which is empty if nothing survives.
        /// </summary>
        public static List<PersonDetectionResult>[] PostprocessNMS(ReadOnlySpan<float> dets, ReadOnlySpan<float> labels, Size[] originalSizes, RectangleF[] resizedRect, int numDetectionsPerBatch, double scoreThreshold = 0.50f,
            int maxOutputBoxesPerClass = 200, // Max final detections per class/image
            double iouThreshold = 0.6,        // IoU threshold for NMS
            int preTopK = 5000,                     // Keep top K detections before NMS
            int afterTopK = 100)
        {
            int batchSize = originalSizes.Length;
            var results = new List<PersonDetectionResult>[batchSize];

            for (int batchIdx = 0; batchIdx < batchSize; batchIdx++)
            {
                var allDetections = new List<(RectangleF Bbox, float Score, float ClassId)>();

                // With numDetectionsPerBatch = 300, image 2 starts at dets[2400] and labels[600],
                // and its detection 5 starts at dets[2420].
                int batchDetStart = batchIdx * numDetectionsPerBatch * 4;
                int batchLabelsStart = batchIdx * numDetectionsPerBatch;

                // Extract all valid detections for this batch
                for (int i = 0; i < numDetectionsPerBatch; i++)
                {
                    int detStart = batchDetStart + i * 4;
                    float score = labels[batchLabelsStart + i];

                    if (score < scoreThreshold)
                        continue; // Skip invalid detections

                    float xmin = dets[detStart];
                    float ymin = dets[detStart + 1];
                    float xmax = dets[detStart + 2];
                    float ymax = dets[detStart + 3];

                    // Only the origin is shifted; width and height are plain corner differences,
                    // so xmin 120 and xmax 180 with X = 20 give x 100 and width 60.
                    var mappedXmin = xmin - resizedRect[batchIdx].X;
                    var mappedYmin = ymin - resizedRect[batchIdx].Y;
                    var mappedWidth = xmax - xmin;
                    var mappedHeight = ymax - ymin;
                    var bb = new RectangleF(mappedXmin, mappedYmin, mappedWidth, mappedHeight);

                    if (bb.Width <= 0 || bb.Height <= 0) continue;
                    allDetections.Add((bb, score, 0));
                }

                if (allDetections.Count == 0)
                {
                    results[batchIdx] = new List<PersonDetectionResult>(); // No detections for this batch
                    continue;
                }

                // Sort detections by score in descending order
                allDetections.Sort((a, b) => b.Score.CompareTo(a.Score));

                // Limit detections before NMS for efficiency
                if (allDetections.Count > preTopK)
                    allDetections.RemoveRange(preTopK, allDetections.Count - preTopK);

                // Perform NMS
                var finalIndices = new List<int>();

                // Simple class-agnostic NMS
                var detectionsIdx = Enumerable.Range(0, allDetections.Count).ToArray();
                // After the descending sort, a box can only be suppressed by an earlier,
                // higher-scored one. detectionsIdx is the identity, so idx always equals i. Equal
                // scores may end up in any order, because List.Sort is not stable.
                float[] areas = new float[allDetections.Count];
                for (int i = 0; i < allDetections.Count; ++i)
                    areas[i] = allDetections[i].Bbox.Width * allDetections[i].Bbox.Height;
                var select_mask = new bool[allDetections.Count];
                int num_select = 0;
                // select_mask marks suppressed boxes, not chosen ones. An unmarked box reached
                // here is kept, until maxOutputBoxesPerClass boxes have been kept.
                for (int i = 0; i < allDetections.Count && num_select < maxOutputBoxesPerClass; ++i)
                {
                    if (select_mask[i]) continue;

                    var idx = detectionsIdx[i];
                    finalIndices.Add(idx);
                    ++num_select;

                    var r1 = allDetections[idx].Bbox;
                    for (int j = i + 1; j < allDetections.Count; ++j)
                    {
                        if (select_mask[j]) continue;

                        var idx2 = detectionsIdx[j];
                        var r2 = allDetections[idx2].Bbox;
                        var l = Math.Max(r1.Left, r2.Left);
                        var t = Math.Max(r1.Top, r2.Top);
                        var rr = Math.Min(r1.Right, r2.Right);
                        var b = Math.Min(r1.Bottom, r2.Bottom);


                        var pWidth = Math.Max(0, rr - l);
                        var pHeight = Math.Max(0, b - t);

                        var inter = pWidth * pHeight;
                        if (inter <= 0)
                            continue; // No overlap

                        // Boxes with non-positive width or height were dropped earlier, so un is
                        // positive. Example: boxes 0..10 by 0..10 and 5..15 by 0..10 have area 100
                        // each and overlap by 50, so IoU is 50/150 = 0.33 and neither is
                        // suppressed at the default 0.6.
                        float un = areas[idx] + areas[idx2] - inter;
                        var iou = inter / un;
                        if (iou > iouThreshold) // Suppress lower-confidence overlapping boxes
                            select_mask[j] = true;
                    }
                }

                results[batchIdx] = new List<PersonDetectionResult>();

                // afterTopK and maxOutputBoxesPerClass both cap the output, and the smaller of the
                // two wins. Kept boxes stay in score order.
                for (int i = 0; i < Math.Min(finalIndices.Count, afterTopK); i++)
                {
                    var index = finalIndices[i];
                    var (bbox, score, classId) = allDetections[index];
                    results[batchIdx].Add(PersonDetectionResult.CreateWithScaling(bbox.Left, bbox.Top,bbox.Right,bbox.Bottom, score, classId, resizedRect[batchIdx].Size, originalSizes[batchIdx]));
                }
            }
            return results;
        }
    }
}
