// Stand-in for KineticCore: repeated hops algorithm set (one result per detected hop). No hop is
// detected: every per-rep list is empty.
using System.Collections.Generic;
using KineticCore.DataTypes;

namespace KineticCore.Models.Algorithms
{
    public class RepeatedHopsAlgorithms : Algorithms
    {
        public RepeatedHopsAlgorithms(SinglePlateStatic data, CollectionParams colParams)
            : base(data, colParams)
        {
        }

        public IList<BaseResults> FcAvg { get; } = NoReps();
        public IList<BaseResults> PeakForce { get; } = NoReps();
        public IList<BaseResults> ConcentricImpulse { get; } = NoReps();
        public IList<BaseResults> EccentricImpulse { get; } = NoReps();
        public IList<BaseResults> SwitchImpulse { get; } = NoReps();
        public IList<BaseResults> EccentricRFD { get; } = NoReps();
        public IList<BaseResults> ContactTime { get; } = NoReps();
        public IList<BaseResults> SwitchTime { get; } = NoReps();
        /// <summary>Inches per hop.</summary>
        public IList<BaseResults> JumpHeightbyFlightTime { get; } = NoReps();
        public IList<BaseResults> RSI { get; } = NoReps();
        public IList<BaseResults> RSITorbetro { get; } = NoReps();

        public int GetNumberOfJumps() => FcAvg.Count;
    }
}
