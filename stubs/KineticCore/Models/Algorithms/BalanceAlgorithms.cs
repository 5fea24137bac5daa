// Stand-in for KineticCore: static balance, dynamic balance and upper-body plank algorithm sets
// (centre-of-pressure sway). Nothing is analysed: every value 0, every index 0.
using KineticCore.DataTypes;
using KineticCore.Models.Results;

namespace KineticCore.Models.Algorithms
{
    public abstract class SwayAlgorithms : Algorithms
    {
        protected SwayAlgorithms(SinglePlateStatic data, CollectionParams colParams)
            : base(data, colParams)
        {
        }

        /// <summary>Square centimetres.</summary>
        public float GetCOPArea() => 0f;
        /// <summary>Centimetres.</summary>
        public float GetMaxCOPXExcursion() => 0f;
        /// <summary>Centimetres.</summary>
        public float GetMaxCOPYExcursion() => 0f;
        /// <summary>Centimetres per second.</summary>
        public float GetAverageSwayVelocity() => 0f;
        /// <summary>Centimetres per second.</summary>
        public float GetPeakSwayVelocity() => 0f;
    }

    public class StaticBalanceAlgorithms : SwayAlgorithms
    {
        public StaticBalanceAlgorithms(SinglePlateStatic data, CollectionParams colParams)
            : base(data, colParams)
        {
        }

        public StaticBalanceIndexes Indexes { get; } = new StaticBalanceIndexes();
    }

    public class DynamicBalanceAlgorithms : SwayAlgorithms
    {
        public DynamicBalanceAlgorithms(SinglePlateStatic data, CollectionParams colParams)
            : base(data, colParams)
        {
        }

        public DynamicBalanceIndexes Indexes { get; } = new DynamicBalanceIndexes();
    }

    public class PlankAlgorithms : SwayAlgorithms
    {
        public PlankAlgorithms(SinglePlateStatic data, CollectionParams colParams)
            : base(data, colParams)
        {
        }

        public PlankIndexes Indexes { get; } = new PlankIndexes();
    }
}
