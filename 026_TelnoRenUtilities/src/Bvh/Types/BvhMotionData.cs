/*
 * Motion data for a BVH clip: a frame time paired with a map from each hierarchy node to its
 * motion entries. Keys use BvhHierarchy's record equality, which includes its settable Offset and
 * Channels.
 */
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.Utilities.Bvh.Types
{
    public sealed record BvhMotionData
    {
        public double FrameTime { get; init; }
        public Dictionary<BvhHierarchy, List<MotionDataEntry>> Data { get; init; }

        public BvhMotionData(double FrameTime, Dictionary<BvhHierarchy, List<MotionDataEntry>> Data)
        {
            this.FrameTime = FrameTime;
            this.Data = Data;
        }

        public void Deconstruct(out double FrameTime, out Dictionary<BvhHierarchy, List<MotionDataEntry>> Data)
        {
            FrameTime = this.FrameTime;
            Data = this.Data;
        }
    }
}
