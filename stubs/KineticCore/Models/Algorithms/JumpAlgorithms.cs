// Stand-in for KineticCore: jump (counter movement / squat jump) algorithm set. No jump is detected:
// flight time and height are null, values 0, series all zero, ranges empty.
using KineticCore.DataTypes;
using KineticCore.Models.Results;

namespace KineticCore.Models.Algorithms
{
    public class JumpAlgorithms : Algorithms
    {
        public JumpAlgorithms(SinglePlateStatic data, CollectionParams colParams)
            : base(data, colParams)
        {
            var samples = data?.Force?.X?.Length ?? 0;
            Acceleration = new float[samples];
            Velocity = new float[samples];
            Position = new float[samples];
        }

        public JumpIndexes Indexes { get; } = new JumpIndexes();
        public float[] Acceleration { get; }
        public float[] Velocity { get; }
        public float[] Position { get; }

        public RangeResults ConcentricImpulseResults => NoRange();
        public RangeResults EccentricImpulseResults => NoRange();
        public RangeResults SwitchImpulseResults => NoRange();
        public RangeResults RateOfForceDevEccResults => NoRange();
        public BaseResults RSIResults => NoResult();
        public BaseResults RSITorbetroResults => NoResult();

        public float GetConcentricImpulse() => 0f;
        public float GetEccentricImpulse() => 0f;
        public float GetSwitchImpulse() => 0f;
        /// <summary>Seconds.</summary>
        public float GetContactTime() => 0f;
        /// <summary>Seconds; null when no flight was detected.</summary>
        public float? GetFlightTime() => null;
        /// <summary>Inches; null when no flight was detected.</summary>
        public float? JumpHeightbyFlightTime() => null;
    }
}
