// Stand-in for KineticCore: centre-of-pressure series of the torque calculations (one float per
// sample). The stand-in computes none; the series are what the holder is given (empty by default).
namespace KineticCore.Math
{
    public class TorqueCalculations
    {
        public float[] FrontCOPX { get; init; } = System.Array.Empty<float>();
        public float[] FrontCOPY { get; init; } = System.Array.Empty<float>();
        public float[] TotalCOPX { get; init; } = System.Array.Empty<float>();
        public float[] TotalCOPY { get; init; } = System.Array.Empty<float>();
    }

    public class TorqueDualCalculations : TorqueCalculations
    {
        public float[] RearCOPX { get; init; } = System.Array.Empty<float>();
        public float[] RearCOPY { get; init; } = System.Array.Empty<float>();
    }
}
