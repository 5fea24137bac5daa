// Stand-in for KineticCore: swing (golf/baseball) algorithm set. No swing is analysed: every value
// is 0, every phase result empty, every index 0.
using KineticCore.AnalysisModel;
using KineticCore.DataTypes;
using KineticCore.Models.Results;

namespace KineticCore.Models.Algorithms
{
    public class SwingAlgorithms : Algorithms
    {
        public SwingAlgorithms(SinglePlateStatic data, CollectionParams colParams)
            : base(data, colParams)
        {
        }

        public SwingIndexes Indexes { get; } = new SwingIndexes();
        public bool IsRightHandedSwing => true;

        public ValueResults StartLoadPhaseResults => NoValue();
        public ValueResults StartDrivePhaseResults => NoValue();
        public ValueResults EndDrivePhaseResults => NoValue();
        public ValueResults StartFxAccelResults => NoValue();
        public ValueResults StartFxDecelResults => NoValue();
        public ValueResults EndFxDecelResults => NoValue();
        public ValueResults StartRotAccResults => NoValue();
        public ValueResults StartRotDecResults => NoValue();
        public ValueResults EndRotDecResults => NoValue();
        public ValueResults GolfBackShiftImpulseResult => NoValue();
        public ValueResults RateOfTorqueDevResultsMz1 => NoValue();

        public float GetBrakingRatio() => 0f;
        public float GetDriveAvgForce() => 0f;
        public float GetDriveImpulse() => 0f;
        public float GetFrontFootFxDecImpulse() => 0f;
        public float GetFrontPlateGlobalMaxFx() => 0f;
        public float GetFrontPlateGlobalMaxFy() => 0f;
        public float GetFrontPlateGlobalMaxFz() => 0f;
        public float GetFxAccelAvgImpulse() => 0f;
        public float GetFxAccelerationImpulse() => 0f;
        public float GetFxDecelAvgImpulse() => 0f;
        public float GetFxDecelerationImpulse() => 0f;
        public float GetFxEfficiency() => 0f;
        public float GetFxImpulseEffRatio() => 0f;
        public float GetLoadAvgForce() => 0f;
        public float GetLoadImpulse() => 0f;
        public float GetLoadQualityFx() => 0f;
        public float GetLoadQualityFz() => 0f;
        public float GetMaxFxDecel() => 0f;
        public float GetMaxFzDrive() => 0f;
        public float GetMaxRotAccTorque() => 0f;
        public float GetMaxRotDecTorque() => 0f;
        public float GetMinFxAccel() => 0f;
        public float GetMinFzLoad() => 0f;
        public float GetRateOfForceDevFx() => 0f;
        public float GetRateOfForceDevFz() => 0f;
        public float GetRateOfForceDevTorque() => 0f;
        public float GetRateOfTorqueDevMz1() => 0f;
        public float GetRateOfTorqueDevMz2() => 0f;
        /// <summary>Seconds from the start of the recording.</summary>
        public float GetTimeEndSwing() => 0f;
        /// <summary>Seconds from the start of the recording.</summary>
        public float GetTimeOfBallContact() => 0f;
        public float GetXAxisTiming() => 0f;
    }

    /// <summary>Swing algorithm set of a dual-plate recording.</summary>
    public class SwingDualAlgorithms : SwingAlgorithms
    {
        public SwingDualAlgorithms(DualPlateStatic data, CollectionParams colParams)
            : base(data, colParams)
        {
        }

        public ValueResults RearPlateFxAtFrontFxMaxResults => NoValue();
        public float GetBackFootFxAccImpulse() => 0f;
        public float GetCombPlateGlobalMax(Axis axis) => 0f;
    }
}
