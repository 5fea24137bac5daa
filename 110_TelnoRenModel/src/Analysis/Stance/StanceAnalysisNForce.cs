using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet;
using ForcePlateSettings = MotionCatalyst.Settings.Program.ForcePlateSettings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Hardware;
using TelnoRen.Utilities.Geometry;

namespace TelnoRen.Model.Analysis.Stance;

/// <summary>
/// Stance analysis using N force plates (multi-plate arrays).
/// Computes CoP for each plate independently, then determines left/right
/// by comparing normal force (Z) of the plates on each side.
/// </summary>
internal static class StanceAnalysisNForce {
    /// <summary>
    /// The layout is only used to get the global rectangle; left and right are then chosen from
    /// each plate's anchor, not from plate ids.
    /// </summary>
    public static IStanceSample StanceFromNPlateSample(
        SynchronizedForceSamples synchronizedForceSamples,
        IMultiForceSensorPlateVersion sensorPlateVersion,
        DeviceLayoutSetting deviceLayoutSetting,
        bool isLeftHanded
    ) {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);
        ArgumentNullException.ThrowIfNull(deviceLayoutSetting);

        var globalRect = deviceLayoutSetting.GetRectGlobalAllDevices(sensorPlateVersion);
        return StanceFromNPlateSample(synchronizedForceSamples, globalRect, isLeftHanded);
    }

    public static IStanceSample StanceFromNPlateSample(
        SynchronizedForceSamples synchronizedForceSamples,
        RectWithUnits globalRect,
        bool isLeftHanded
    ) {
        int plateCount = synchronizedForceSamples.Count;

        // Compute CoP for each plate
        var copPerPlate = new Length2d?[plateCount];

        // Index i in copPerPlate matches index i in the synchronized samples, so per-plate CoPs
        // stay in step with their plates.
        for (int i = 0; i < plateCount; i++) {
            ForceSampleWithLayout fswl = synchronizedForceSamples[i];
            copPerPlate[i] = CopForPlate(fswl.Force, globalRect, fswl.LayoutAnchor.Center);
        }

        // Determine left vs right based on normal force of the plates.
        // "Left" is the plate with the greatest reliable Fz among those whose
        // anchor center X is positive, "Right" is the plate with the greatest
        // reliable Fz among those whose anchor center X is negative.
        Length2d? leftCop = null;
        Length2d? rightCop = null;
        // Starting at zero means a plate only counts for a side if its Fz is strictly above zero
        // and above every earlier plate on that side.
        var maxForceLeft = Force.Zero;
        var maxForceRight = Force.Zero;

        for (int i = 0; i < plateCount; i++) {
            ForceSampleWithLayout fswl = synchronizedForceSamples[i];
            Length centerX = fswl.LayoutAnchor.Center.X;
            Force fz = fswl.Force.Fz;

            // Unreliable plates are left out of the side choice but still keep their per-plate CoP
            // entry.
            if (!ForcePlateHelper.IsForceReliable(fz)) continue;

            // The 0.001 cm dead band keeps plates centred on X = 0 out of both sides. A side with
            // no reliable loaded plate keeps a null CoP.
            if (centerX.Centimeters > 0.001 && fz > maxForceLeft) {
                leftCop = copPerPlate[i];
                maxForceLeft = fz;
            } else if (centerX.Centimeters < -0.001 && fz > maxForceRight) {
                rightCop = copPerPlate[i];
                maxForceRight = fz;
            }
        }

        return new StanceSampleForceN(
            synchronizedForceSamples.Time,
            leftCop,
            rightCop,
            isLeftHanded,
            copPerPlate);
    }

    /// <summary>
    /// Same transform as in the dual-plate analysis: local CoP shifted by the plate anchor minus
    /// the global rectangle centre; a null CoP stays null.
    /// </summary>
    private static Length2d? CopForPlate(ForceSample forceSample, RectWithUnits globalRect, Length2d anchor) {
        Length2d? localCop = forceSample.CalculateCOP(Length.Zero);

        if (localCop is null) {
            return null;
        }

        Length2d offset = -globalRect.Center + anchor;
        return localCop.Value + offset;
    }
}
