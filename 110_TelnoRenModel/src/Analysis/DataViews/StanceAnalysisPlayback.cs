/*
 * Builds the per-frame stance samples for playback once, when the object is created. The sensor
 * plate version picks one of three sources: Torbetro front/back force results for baseball plates,
 * two synchronized force plate views for dual-force plates, or else the filtered samples of a
 * single pressure pad. Each path turns every input frame into a stance in parallel, keeps the
 * input order, and stores the list in Samples. The force paths throw when their inputs are
 * missing, and a pressure pad count other than one gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Model.Analysis.Stance;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Analysis.DataViews
{
    public class StanceAnalysisPlayback : IStanceAnalysisPlayback
    {
        /// <summary>
        /// Every converter receives isLeftHanded, so the same frames give mirrored stances for each
        /// batting side.
        /// </summary>
        public StanceAnalysisPlayback(
            ISensorPlateVersion sensorPlateVersion,
            DeviceLayoutSetting deviceLayout,
            IReadOnlyList<IForcePlateView> forceWithLayout,
            IReadOnlyList<IPressurePadView> pressureWithLayout,
            ITorbetroForceAnalysis torbetroForceAnalysis,
            bool isLeftHanded)
        {
            if (sensorPlateVersion is BaseballSensorPlateVersion baseballSensorPlateVersion)
            {
                // Baseball stance comes only from Torbetro front/back force results, so missing
                // results are a hard error, not an empty playback.
                if (torbetroForceAnalysis == null || !torbetroForceAnalysis.Results.HasValue)
                {
                    throw new InvalidOperationException(
                        "Expected torbetro analysis results for baseball sensorplate version");
                }

                // This is checked only after the Torbetro results, so missing results are reported
                // first when both are absent.
                if (deviceLayout == null)
                {
                    throw new InvalidOperationException(
                        "Expected device layout settings results for baseball sensorplate version");
                }

                Log.Analysis.Info("Using force-based (torbetro) baseball stance analysis");

                {
                    // Results is nullable, and Value is safe here because HasValue was checked
                    // above.
                    var torbetroForceData = torbetroForceAnalysis.Results.Value;
                    // AsParallel comes after Select; AsOrdered keeps ToList in the same order as
                    // the input frames.
                    Samples = torbetroForceData
                        .Select(r =>
                            CenterOfPressureAnalysisTorbetro.StanceFromTorbetroBaseballFrontBackForce(r,
                                baseballSensorPlateVersion, deviceLayout, isLeftHanded))
                        .AsParallel()
                        .AsOrdered()
                        .ToList();
                }
            }
            else if (sensorPlateVersion is DualForceSensorPlateVersion dualForcePlateVersion)
            {
                if (forceWithLayout == null)
                {
                    throw new ArgumentNullException(nameof(forceWithLayout));
                }

                // Exactly two views are accepted, one per plate, because the dual-force converter
                // works on paired samples.
                if (forceWithLayout.Count != 2)
                {
                    throw new ArgumentException("Need two force plate views when sensor plate version is a DualForceSensorPlateVersion", nameof(forceWithLayout));
                }

                if (deviceLayout == null)
                {
                    throw new ArgumentException("Device layout is needed for DualForceSensorPlateVersion",
                        nameof(deviceLayout));
                }

                Log.Analysis.Info("Using dual force-based stance analysis");

                {
                    // The two plate streams are aligned into combined samples first, so each
                    // stance comes from matching moments on both plates.
                    var syncView = SynchronizedForcePlatesView.SynchronizeForceViews(forceWithLayout, sensorPlateVersion,
                        deviceLayout);
                    Samples = syncView.Samples
                        .Select(s => CenterOfPressureAnalysisDualForce.StanceFromDualForceSample(s,
                            dualForcePlateVersion, deviceLayout, isLeftHanded))
                        .AsParallel()
                        .AsOrdered()
                        .ToList();
                }
            }
            else if (pressureWithLayout.Count == 1)
            {
                // First is safe here because the count was checked to be exactly one.
                var ppView = pressureWithLayout.First();
                Log.Analysis.Info("Using pressure-based stance analysis");
                // The pressure path ignores deviceLayout and uses the pad's own device version and
                // cell bounds for each filtered sample.
                var data = ppView
                    .FilteredSamples
                    .Select(s =>
                        AccumulatedFootPrintMaker.Create(s, ppView.DeviceVersion, ppView.DeviceVersion.GetCellBounds(),
                            isLeftHanded))
                    .AsParallel()
                    .AsOrdered()
                    .ToList();

                Samples = data;
            }
            else
            {
                // This is an empty array rather than null, so callers can always iterate or count
                // Samples.
                Samples = Array.Empty<IStanceInfo>();
            }
        }

        /// <summary>
        /// This is set only in the constructor, so the list stays fixed for the life of the object.
        /// </summary>
        public IReadOnlyList<IStanceInfo> Samples { get; }
    }
}
