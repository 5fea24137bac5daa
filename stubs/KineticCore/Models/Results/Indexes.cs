// Stand-in for KineticCore: sample indexes of the detected events per activity (Algorithms.Indexes).
// The stand-in detects nothing, so every index stays 0.
namespace KineticCore.Models.Results
{
    public class SwingIndexes
    {
        public int StartOfVerticalLoadPhase { get; init; }
        public int MinimumVerticalLoadForce { get; init; }
        public int StartOfVerticalDrivePhase { get; init; }
        public int MaximumVerticalDriveForce { get; init; }
        public int EndOfVerticalDrivePhase { get; init; }
        public int StartOfHorizontalAccelerationPhase { get; init; }
        public int MaximumHorizontalAccelerationForce { get; init; }
        public int StartOfHorizontalBrakingPhase { get; init; }
        public int MaximumHorizontalBrakingForce { get; init; }
        public int EndOfHorizontalBrakingPhase { get; init; }
        public int StartOfRotationalAccelerationPhase { get; init; }
        public int MaximumPositiveTorque { get; init; }
        public int StartOfRotationalDecelerationPhase { get; init; }
        public int MaximumNegativeTorque { get; init; }
        public int EndOfRotationalDecelerationPhase { get; init; }
        public int StartOfVerticalMomentAccelerationPhase { get; init; }
        public int TopOfBackswing { get; init; }
        public int GolfSwingInitiation { get; init; }
        public int StartOfBaseballStridePhase { get; init; }
        public int StartOfBaseballSwingInitiationPhase { get; init; }
    }

    public class JumpIndexes
    {
        public int InitiationOfCountermovement { get; init; }
        public int ReturnToBodyweightAfterCountermovement { get; init; }
        public int StartOfNetImpulse { get; init; }
        public int Takeoff { get; init; }
        public int Landing { get; init; }
    }

    public class ImtpIndexes
    {
        public int StartOfMovement { get; init; }
        public int EndOfMovement { get; init; }
        public int StartOfHold { get; init; }
        public int EndOfHold { get; init; }
        public int PeakVerticalForce { get; init; }
    }

    public class StaticBalanceIndexes
    {
        public int StartStaticBalance { get; init; }
        public int EndStaticBalance { get; init; }
    }

    public class DynamicBalanceIndexes
    {
        public int StartDynamicBalance { get; init; }
        public int EndDynamicBalance { get; init; }
    }

    public class PlankIndexes
    {
        public int StartPlank { get; init; }
        public int EndPlank { get; init; }
    }
}
