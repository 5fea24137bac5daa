/*
 * Turns one force plate's samples into center-of-pressure samples and passes them to the shared
 * CenterOfPressureAnalysis together with the plate's physical layout. Each force sample gets a CoP
 * computed from its own forces and is paired with the stance sample nearest in time, if there are
 * any stance samples. AnalyzeLive wraps the single current stance in a one-element array and
 * delegates to Analyze. Failures while building the view are logged and become the empty view, but
 * a null sensor plate version is thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Analysis
{
    static class CenterOfPressureAnalysisForceAndPressure
    {
        #region Files

        internal static CenterOfPressureView Analyze(
            ISensorPlateVersion sensorPlateVersion,
            IForcePlateView? fpView,
            IStanceInfo? baseStance,
            IReadOnlyList<IStanceInfo>? stanceSamples,
            bool isLeftHanded)
        {
            // This check sits outside the try, so the exception reaches the caller instead of
            // being logged and replaced by the empty view.
            if (sensorPlateVersion == null) throw new ArgumentNullException(nameof(sensorPlateVersion));
            try
            {
                var forces = fpView?.Data;
                // A null view, null Data or an empty sample list all yield the empty view, so
                // fpView is known to be non-null from here on.
                if (forces == null || forces.Count == 0) return CenterOfPressureView.Empty;

                stanceSamples ??= new List<IStanceInfo>();

                // True when at least one sample's vertical force exceeds the minimum person weight
                // expressed in kilogram-force; the shared analysis receives this as its has-data
                // flag.
                bool hasForce = forces.Any(v => v.Fz > UnitsNet.Force.FromKilogramsForce(PersonWeightConstants.MinimumPersonWeight.Kilograms));

                // Convert the forceplate data to times by attaching the closed stanceplate data.
                var cops = new List<CopSample>(forces.Count);
                foreach (var forceSample in forces)
                {
                    // The nearest match is found by binary search on time ticks, so the stance
                    // samples are expected in time order. With no stance samples the CoP sample
                    // carries a null stance.
                    var stanceSample = !stanceSamples.Any()
                        ? null
                        : stanceSamples.BinarySearchNearestBy(v => v.Time.Ticks, forceSample.Time.Ticks);

                    var cop = forceSample.CalculateCOP(UnitsNet.Length.Zero);
                    // Each CoP sample keeps the force sample's time, not the matched stance
                    // sample's time.
                    cops.Add(new CopSample(cop, stanceSample, forceSample.Time));
                }

                return CenterOfPressureAnalysis.Analyze(sensorPlateVersion, cops, baseStance, hasForce, fpView.PhysicalLayoutRect, isLeftHanded);
            }
            catch (Exception e)
            {
                Log.Model.Error(e, "Could not create CenterOfPressureView. Returning empty view.");
                return CenterOfPressureView.Empty;
            }
        }

        public static CenterOfPressureView? AnalyzeLive(
            IForcePlateView? forcePlateView,
            IPressurePadView? pressureView,
            IStanceInfo? currentStance,
            IStanceInfo? baseStance,
            ISensorPlateVersion sensorPlateVersion,
            bool isLeftHanded)
        {
            // If we dont have force dont continue.
            if (forcePlateView.IsDefault())
            {
                return null;
            }

            IStanceInfo[]? stanceSamples = null;
            // A default current stance leaves stanceSamples null, which Analyze replaces with an
            // empty list, so every CoP sample then has no stance.
            if (!currentStance.IsDefault()) stanceSamples = new[] {currentStance};
            return Analyze(sensorPlateVersion, forcePlateView, baseStance, stanceSamples, isLeftHanded);
        }
        #endregion // Files
    }
}
