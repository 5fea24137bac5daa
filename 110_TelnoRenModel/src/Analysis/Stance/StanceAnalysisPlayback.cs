/*
 * Builds the full stance sample list for playback once, in the constructor, and exposes it through
 * Samples. A dual force version resolves its two plates and the global rectangle, low-pass filters
 * the synchronized force samples, and keeps only frames that contain both plates. A multi-force
 * version filters the same way and maps every frame to an N-plate sample. Any other version uses
 * pressure data, but only when exactly one pad is present. Missing inputs or unsupported data
 * leave Samples empty instead of throwing, except when dual plates are absent from the layout.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.CenterOfPressure;
using TelnoRen.Model.Hardware;

namespace TelnoRen.Model.Analysis.Stance;

/// <summary>
///     Computes a playback-ready stance sample sequence from force, pressure, or device-version data.
///     Dispatches to the appropriate stance analysis based on sensor plate version type:
///     - DualForceSensorPlateVersion: dual-plate force analysis
///     - IMultiForceSensorPlateVersion: N-plate force analysis (multi-plate arrays)
///     - Otherwise, with exactly one pressure pad: pressure-based stance analysis
/// </summary>
public sealed class StanceAnalysisPlayback : IStanceAnalysisPlayback {
    public StanceAnalysisPlayback(
        ISensorPlateVersion? sensorPlateVersion,
        DeviceLayoutSetting? deviceLayout,
        IReadOnlyList<IPressurePadView> pressureWithLayout,
        ISynchronizedForcePlatesView? synchronizedForcePlatesView,
        bool isLeftHanded
    ) {
        // Without a version or a layout, no path can resolve plates or the global rectangle.
        if (sensorPlateVersion is null || deviceLayout is null) {
            Samples = Array.Empty<IStanceSample>();
            return;
        }

        // Check version type first - dispatch to appropriate analysis
        if (sensorPlateVersion is DualForceSensorPlateVersion dualVersion) {
            if (synchronizedForcePlatesView is null) {
                Log.Analysis.Warn("No synchronized force view for DualForceSensorPlateVersion; stance samples are empty");
                Samples = Array.Empty<IStanceSample>();
                return;
            }

            Log.Analysis.Info("Using dual force-based stance analysis");

            // Find force plate settings
            TelnoRen.Model.Hardware.DeviceLayoutExtensions.FindDualForcePlates(deviceLayout.ForcePlates, dualVersion.LayoutFrontForcePlateId,
                dualVersion.LayoutBackForcePlateId,
                out var frontPlate,
                out var backPlate);

            // A missing force view only yields an empty result, but a layout lacking either
            // configured plate is treated as an error.
            if (frontPlate is null || backPlate is null) {
                throw new InvalidOperationException("Could not find required force plate settings");
            }

            var globalRect = deviceLayout.GetRectGlobalAllDevices(sensorPlateVersion);

            // Filtering runs before any CoP is computed, and both force paths use the same default
            // CoP filter.
            var filteredSamples = ForceFiltering.Lowpass(synchronizedForcePlatesView.Samples, ForceFiltering.LowpassFilterConfig.DefaultCoPFilter);
            var count = filteredSamples.Count;
            var accepted = new List<IStanceSample>(count);
            for (int i = 0; i < count; i++) {
                // Incomplete frames come back null and are dropped. As a result, Samples can be
                // shorter than the filtered list, and its indices need not line up with it.
                IStanceSample? sample = StanceAnalysisDualForce.TryStanceFromDualSample(
                    filteredSamples[i],
                    frontPlate,
                    backPlate,
                    globalRect,
                    isLeftHanded);
                if (sample is not null) {
                    accepted.Add(sample);
                }
            }

            // This counts only frames rejected for a missing plate. A frame is kept even when a
            // plate's CoP is null.
            int skipped = count - accepted.Count;
            if (skipped > 0) {
                Log.Analysis.Warn($"Skipped {skipped} of {count} recorded force samples that did not contain both configured plates");
            }

            Samples = accepted;
            return;
        }

        if (sensorPlateVersion is IMultiForceSensorPlateVersion multiVersion) {
            if (synchronizedForcePlatesView is null) {
                Log.Analysis.Warn("No synchronized force view for multi-force plate version; stance samples are empty");
                Samples = Array.Empty<IStanceSample>();
                return;
            }

            Log.Analysis.Info("Using N-plate force-based stance analysis ({PlateCount} plates)", multiVersion.ForcePlates.Count);

            var globalRect = deviceLayout.GetRectGlobalAllDevices(sensorPlateVersion);

            var filteredSamples = ForceFiltering.Lowpass(synchronizedForcePlatesView.Samples, ForceFiltering.LowpassFilterConfig.DefaultCoPFilter);
            var count = filteredSamples.Count;
            // Every filtered frame yields exactly one stance sample, so here Samples keeps the
            // same count and order as the filtered force samples.
            var samples = new IStanceSample[count];
            for (int i = 0; i < count; i++) {
                samples[i] = StanceAnalysisNForce.StanceFromNPlateSample(filteredSamples[i], globalRect,
                    isLeftHanded);
            }

            Samples = samples;
            return;
        }

        // Zero pads or several pads fall through to the empty result.
        if (pressureWithLayout.Count == 1) {
            // Pressure-based data
            IPressurePadView pressure = pressureWithLayout[0];
            Log.Analysis.Info("Using pressure-based stance analysis");

            // The pressure path uses the view's already filtered samples. Each frame is built with
            // the same pad layout and its cell bounds.
            var pressureSamples = pressure.FilteredSamples;
            var count = pressureSamples.Count;
            var samples = new StanceSamplePressure[count];
            var pressurePadLayout = deviceLayout.PressurePadLayout;
            for (int i = 0; i < count; i++) {
                samples[i] = AccumulatedFootPrintMaker.Create(
                    pressureSamples[i],
                    pressure.DeviceVersion,
                    pressurePadLayout,
                    pressurePadLayout.CellBounds,
                    isLeftHanded);
            }

            Samples = samples;
            return;
        }

        // No supported data available
        Samples = Array.Empty<IStanceSample>();
    }

    /// <summary>
    /// Assigned on every constructor path that does not throw, and always to a non-null list.
    /// </summary>
    public IReadOnlyList<IStanceSample> Samples { get; }
}
