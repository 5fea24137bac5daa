// Stand-in for KineticCore: push-up and plyometric push-up algorithm sets (one result per detected
// repetition). No repetition is detected: every per-rep list is empty and the count is 0.
using System.Collections.Generic;
using KineticCore.DataTypes;

namespace KineticCore.Models.Algorithms
{
    public class PushUpsCMAlgorithms : Algorithms
    {
        public PushUpsCMAlgorithms(SinglePlateStatic data, CollectionParams colParams)
            : base(data, colParams)
        {
        }

        public IList<BaseResults> PeakForce { get; } = NoReps();
        public IList<BaseResults> Impulse { get; } = NoReps();
        public IList<BaseResults> RFD { get; } = NoReps();
        public BaseResults GetNumPushUpsResults => new BaseResults(PeakForce.Count);
    }

    public class PlyoPushUpsAlgorithms : PushUpsCMAlgorithms
    {
        public PlyoPushUpsAlgorithms(SinglePlateStatic data, CollectionParams colParams)
            : base(data, colParams)
        {
        }

        /// <summary>Milliseconds per repetition.</summary>
        public IList<BaseResults> FlightTime { get; } = NoReps();
        /// <summary>Milliseconds per repetition.</summary>
        public IList<BaseResults> ContactTime { get; } = NoReps();
        public IList<BaseResults> RSI { get; } = NoReps();
    }
}
