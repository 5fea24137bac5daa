/*
 * Turns synchronized back and front force plate samples into per-sample Torbetro force analysis
 * results, either from recorded views (playback) or from already synchronized live samples. Both
 * entry points look up the back and front plate layouts by id. They then map each synchronized
 * pair into the analysis frame through NormalizeForceData and CreateForceData, and pass the array
 * and its matching timestamps to SwingAnalysis.ComputeResults. Finally,
 * TransformForceAnalysisResults maps each result back into the TelnoRen frame. The playback path
 * synchronizes the raw views itself. Fewer than 20 normalized samples give an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Components.DictionaryAdapter;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Extensions;
using SwingAnalysisNet;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToAngle;

namespace TelnoRen.Model.Analysis
{
    public static class TorbetroForceAnalysisFactory
    {
        /// <summary>
        /// Below this many samples no analysis is run; AnalyzeLive checks it both on its input and
        /// after normalization.
        /// </summary>
        public const int MinNumForceSamples = 20;

        public static List<TorbetroForceAnalysisResult> AnalyzePlayback(
            IReadOnlyCollection<IForcePlateView> forcePlateViews,
            DeviceLayoutSetting deviceLayoutSetting,
            BaseballSensorPlateVersion sensorPlateVersion)
        {
            ForcePlateSettings backLayout, frontLayout;
            try
            {
                // Single throws when no setting or more than one setting matches the id; both
                // cases become DeviceLayoutMissingDeviceException.
                backLayout = deviceLayoutSetting.ForcePlates.Single(v => v.LayoutDeviceId == sensorPlateVersion.LayoutBackForcePlateId);
                frontLayout = deviceLayoutSetting.ForcePlates.Single(v => v.LayoutDeviceId == sensorPlateVersion.LayoutFrontForcePlateId);
            }
            catch (InvalidOperationException)
            {
                // With no views the id list is empty, so the layout exception is still thrown.
                string ids = forcePlateViews
                    .Select(view => view.LayoutDeviceId)
                    .Select(g => g.ToString())
                    .DefaultIfEmpty(string.Empty)
                    .Aggregate((working, next) => working + ", " + next);

                // The exception carries the supplied view ids joined by ", ", so two views give
                // "id1, id2", for comparison with the layout.
                throw new DeviceLayoutMissingDeviceException().AddVar(() => ids);
            }


            // Normalize Data
            var selectedForcePlates = SynchronizedForcePlatesView.SynchronizeForceViews(forcePlateViews,
                sensorPlateVersion,
                deviceLayoutSetting
                );

            // Pairs each synchronized sample into a back and front reading using the plate ids
            // from the sensor plate version.
            var syncedForceSamples = SynchronizedDualForceSample
                .FromSynchronizedSamples(selectedForcePlates.Samples, sensorPlateVersion)
                .ToList();

            // The timestamps list is filled in step with normalizedSamples, so index i of both
            // describes the same instant; ToForceAnalysisResult relies on that pairing.
            List<ForceData> normalizedSamples = NormalizeForceData(deviceLayoutSetting, backLayout, frontLayout, syncedForceSamples, out List<TimeSpan> timestamps);

            if (normalizedSamples.Count < MinNumForceSamples)
            {
                // Insufficient samples captured. not an error
                return new List<TorbetroForceAnalysisResult>();
            }
            // ComputeResults takes an array, so the list is copied here before the results are
            // mapped back to their timestamps.
            List<TorbetroForceAnalysisResult> results = SwingAnalysis.ComputeResults(normalizedSamples.ToArray()).ToForceAnalysisResult(timestamps);

            return TransformForceAnalysisResults(deviceLayoutSetting, results);
        }

        /// <summary>
        /// Returns null (with an error log) when the input holds fewer than 20 samples, but an
        /// empty list when the normalized count is below 20, so callers must handle both.
        /// </summary>
        public static List<TorbetroForceAnalysisResult> AnalyzeLive(ISensorPlateVersion sen,
            IReadOnlyList<SynchronizedForceSamples> samples,
            DeviceLayoutSetting deviceLayoutSetting)
        {
            // The type check runs before the sample count check, so a wrong or null plate version
            // throws even for short input.
            if (!(sen is BaseballSensorPlateVersion sensorPlateVersion))
            {
                throw new ArgumentException("Only baseball sensor plates are supported", nameof(sen));
            }

            if (samples.Count < MinNumForceSamples)
            {
                Log.Model.Error($"Too few force samples ({samples.Count}), 20 is required");
                return null;
            }

            ForcePlateSettings backLayout, frontLayout;
            try
            {
                backLayout = deviceLayoutSetting.ForcePlates.Single(v => v.LayoutDeviceId == sensorPlateVersion.LayoutBackForcePlateId);
                frontLayout = deviceLayoutSetting.ForcePlates.Single(v => v.LayoutDeviceId == sensorPlateVersion.LayoutFrontForcePlateId);
            }
            catch (InvalidOperationException)
            {
                // Unlike the playback path, no device ids are attached to this exception.
                throw new DeviceLayoutMissingDeviceException();
            }

            var dualForceSamples = SynchronizedDualForceSample
                .FromSynchronizedSamples(samples, sensorPlateVersion)
                .ToList();
            List<ForceData> normalizedSamples = NormalizeForceData(deviceLayoutSetting, backLayout, frontLayout, dualForceSamples, out List<TimeSpan> timestamps);

            if (normalizedSamples.Count < MinNumForceSamples)
            {
                // Insufficient samples captured. not an error
                return new List<TorbetroForceAnalysisResult>();
            }
            List<TorbetroForceAnalysisResult> results = SwingAnalysis.ComputeResults(normalizedSamples.ToArray()).ToForceAnalysisResult(timestamps);

            return TransformForceAnalysisResults(deviceLayoutSetting, results);
        }

        /// <summary>
        /// Converts each result from the analysis frame back to the TelnoRen frame and applies the
        /// layout rotation to the total center of pressure and to the velocity.
        /// </summary>
        private static List<TorbetroForceAnalysisResult> TransformForceAnalysisResults(DeviceLayoutSetting deviceLayoutSetting,
            List<TorbetroForceAnalysisResult> analysisResults)
        {
            // Assigned to a List variable, so the Castle EditableList is used here as an ordinary
            // list.
            List<TorbetroForceAnalysisResult> transformedForceAnalysis = new EditableList<TorbetroForceAnalysisResult>();
            foreach (TorbetroForceAnalysisResult forceAnalysisResult in analysisResults)
            {
                Angle angle = deviceLayoutSetting.Rotation.Value;
                // Only some fields change. The total center of pressure is rotated without an axis
                // change, and the velocity gets an axis change and then a rotation. Per-plate and
                // aggregated values get the axis change only. Totals, stride metrics, free
                // moments, velocity total, swing power and time pass through unchanged.
                transformedForceAnalysis.Add(new TorbetroForceAnalysisResult(
                    // Don't move the center of pressure up and left since the injected center of pressure from the run is based on this and we don't want to round again when computing the bookmarks, that leads to wrong values
                    forceAnalysisResult.CenterOfPressureTotal.Rotate(angle),
                    forceAnalysisResult.CenterOfPressureBack
                        .TransformCoordinateSystemFromTorbetroToTelnoRen(),
                    forceAnalysisResult.CenterOfPressureFront
                        .TransformCoordinateSystemFromTorbetroToTelnoRen(),
                    forceAnalysisResult.ForcesFront
                        .TransformCoordinateSystemFromTorbetroToTelnoRen(),
                    forceAnalysisResult.ForcesBack
                        .TransformCoordinateSystemFromTorbetroToTelnoRen(),
                    forceAnalysisResult.ForcesTotal,
                    forceAnalysisResult.ForcesAggregated
                        .TransformCoordinateSystemFromTorbetroToTelnoRen(),
                    forceAnalysisResult.TorqueTotal
                        .TransformCoordinateSystemFromTorbetroToTelnoRen(),
                    forceAnalysisResult.RateOfForceDevelopmentFront
                        .TransformCoordinateSystemFromTorbetroToTelnoRen(),
                    forceAnalysisResult.RateOfForceDevelopmentBack
                        .TransformCoordinateSystemFromTorbetroToTelnoRen(),
                    forceAnalysisResult.RateOfForceDevelopmentTotal,
                    forceAnalysisResult.StrideDistance,
                    forceAnalysisResult.StrideWidth,
                    forceAnalysisResult.OpenDistance,
                    forceAnalysisResult.StanceAngle,
                    forceAnalysisResult.FreeMomentFront,
                    forceAnalysisResult.FreeMomentBack,
                    forceAnalysisResult.FreeMomentTotal,
                    forceAnalysisResult.CenterOfPressureVelocity
                        .TransformCoordinateSystemFromTorbetroToTelnoRen()
                        .Rotate(angle),
                    forceAnalysisResult.CenterOfPressureVelocityTotal,
                    forceAnalysisResult.SwingPower,
                    forceAnalysisResult.Time
                ));
            }
            // One output per input, in the same order, so the timestamps stay aligned.
            return transformedForceAnalysis;
        }

        /// <summary>
        /// Maps each synchronized pair into the analysis frame: rotate each plate into the layout
        /// orientation, then switch to Torbetro axes. Rotating must come before the axis change
        /// because the angles are defined in TelnoRen coordinates.
        /// </summary>
        private static List<ForceData> NormalizeForceData(
            DeviceLayoutSetting deviceLayoutSetting,
            // ReSharper disable once SuggestBaseTypeForParameter
            ForcePlateSettings backLayout,
            // ReSharper disable once SuggestBaseTypeForParameter
            ForcePlateSettings frontLayout,
            IReadOnlyList<SynchronizedDualForceSample> samples,
            out List<TimeSpan> timestamps)
        {
            List<ForceData> ret = new List<ForceData>();
            timestamps = new List<TimeSpan>();
            foreach (SynchronizedDualForceSample synced in samples)
            {
                // The back plate is turned by layout rotation minus its own orientation; with
                // rotation 90° and orientation 90° it is not turned at all.
                ForceSample back = synced.Back
                    .Rotate(deviceLayoutSetting.Rotation.Value - backLayout.Orientation.Value)
                    .TransformCoordinateSystemFromTelnoRenToTorbetro();
                // The front plate gets an extra 180°; with rotation 0° and orientation 0° it is
                // turned by a half turn while the back plate is not.
                ForceSample front = synced.Front
                    .Rotate(deviceLayoutSetting.Rotation.Value - frontLayout.Orientation.Value + 180.Degrees())
                    .TransformCoordinateSystemFromTelnoRenToTorbetro();
                // The front reading goes first, matching the parameter order of CreateForceData.
                ret.Add(CreateForceData(front, back));
                timestamps.Add(synced.Time);
            }
            return ret;
        }

        /// <summary>
        /// Copies forces as newtons and moments as newton-metres into plain numbers; the back plate
        /// fills the Rear fields.
        /// </summary>
        private static ForceData CreateForceData(
            ForceSample frontPlate, ForceSample backPlate
        )
        {
            ForceData forceData = new ForceData();
            forceData.FX_Front = frontPlate.Fx.Newtons;
            forceData.FY_Front = frontPlate.Fy.Newtons;
            forceData.FZ_Front = frontPlate.Fz.Newtons;
            forceData.MX_Front = frontPlate.Mx.NewtonMeters;
            forceData.MY_Front = frontPlate.My.NewtonMeters;
            forceData.MZ_Front = frontPlate.Mz.NewtonMeters;
            forceData.FX_Rear = backPlate.Fx.Newtons;
            forceData.FY_Rear = backPlate.Fy.Newtons;
            forceData.FZ_Rear = backPlate.Fz.Newtons;
            forceData.MX_Rear = backPlate.Mx.NewtonMeters;
            forceData.MY_Rear = backPlate.My.NewtonMeters;
            forceData.MZ_Rear = backPlate.Mz.NewtonMeters;

            return forceData;
        }
    }
}
