// Stand-in for KineticCore: base of the per-activity algorithm sets the analysis model hands out. It
// carries the plate data it was given; the stand-in runs no algorithm, so results are empty/zero and
// the centre-of-pressure series are empty.
using System.Collections.Generic;
using KineticCore.DataTypes;
using KineticCore.Math;

namespace KineticCore.Models.Algorithms
{
    public class Algorithms
    {
        private readonly CollectionParams _colParams;

        public Algorithms(SinglePlateStatic data, CollectionParams colParams)
        {
            Data = data;
            _colParams = colParams;
            DualData = data as IDualPlateData;
            Torque = DualMode ? new TorqueDualCalculations() : new TorqueCalculations();
        }

        /// <summary>The analysed plate (the front plate of a dual setup).</summary>
        public SinglePlateStatic Data { get; }

        /// <summary>Rear and summed plates; null for a single plate.</summary>
        public IDualPlateData DualData { get; }

        public bool DualMode => DualData != null;

        public TorqueCalculations Torque { get; }

        /// <summary>Body weight (N) as given in the collection parameters; 0 when none was given.</summary>
        public float GetWeight() => _colParams?.Weight ?? 0f;

        protected static BaseResults NoResult() => new BaseResults(0f);

        protected static ValueResults NoValue() => new ValueResults(0f, System.Array.Empty<float>(), 0);

        protected RangeResults NoRange() => new RangeResults(0f, new float[Data?.Force?.X?.Length ?? 0], 0, 0);

        protected static IList<BaseResults> NoReps() => new List<BaseResults>();
    }
}
