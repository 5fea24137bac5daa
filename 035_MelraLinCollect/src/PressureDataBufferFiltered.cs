/*
 * Filters live pressure samples. The class subscribes to a buffer's LastDataSample event, runs
 * each sample through a PressureDataProcessor and republishes the result through ProcessedData.
 * The processor is configured once at construction from the sensor plate version and the matching
 * per-pad hardware settings. When the plate version has no pressure pad, samples pass through with
 * no filter and zero cell spacing. Dispose detaches from the buffer.
 */
using System;
using System.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.ProgramSettings.Hardware;
using UnitsNet;

namespace MelraLin.Collect
{
    public sealed class PressureDataBufferFiltered : IDisposable
    {
        private readonly DebugSettings _debugSettings;

        private readonly HardwareSettings _hardwareSettings;

        public event Action<PressureSample> ProcessedData;

        private readonly PressureDataProcessor _processor;

        private readonly IPressureDataBuffer _buffer;

        private readonly PressurePadIdentifier _pressurePlateIdentifer;

        public PressureDataBufferFiltered(IPressureDataBuffer buffer, HardwareSettings hardwareSettings, DebugSettings debugSettings, Func<bool> isSubjectLeftHanded, PressurePadIdentifier pressurePlateIdentifier)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            if (isSubjectLeftHanded == null)
            {
                throw new ArgumentNullException(nameof(isSubjectLeftHanded));
            }

            this._hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
            this._debugSettings = debugSettings ?? throw new ArgumentNullException(nameof(debugSettings));
            this._pressurePlateIdentifer = pressurePlateIdentifier ?? throw new ArgumentNullException(nameof(pressurePlateIdentifier));

            var sensorPlateVersionDefinition = SensorPlateVersions.GetFromVersionNumber(hardwareSettings.SensorPlateVersion);
            var sp = sensorPlateVersionDefinition.PressurePad;
            if (sp != null)
            {
                sp.GetDefaultFilterSettings(out var filterType, out var filterParameters);

                var useCustomFilterSettings = false;
                PressurePadDeviceSettings ppSettings = null;
                // Pad settings are only used when exactly one configured pad equals the
                // identifier. With zero or several matches, ppSettings stays null, so the default
                // filter parameters apply and flip and mirror read false.
                var matchingPressurePads = hardwareSettings.PressurePads.Where(p => p.Equals(this._pressurePlateIdentifer)).ToList();
                if (matchingPressurePads.Any() && matchingPressurePads.Count == 1)
                {
                    ppSettings = matchingPressurePads.First();
                    useCustomFilterSettings = ppSettings.UseCustomFilterSettings;
                }
                if (useCustomFilterSettings)
                {
                    // Only the parameters are replaced; the filter type stays the plate's default.
                    filterParameters = ppSettings.GetCustomFilterSettings(filterType);
                }

                // Flip and mirror are passed as delegates that read ppSettings on each call, so
                // later changes to that settings object take effect without rebuilding the
                // processor.
                this._processor = new PressureDataProcessor(filterType, filterParameters, sp.CellSpacing, isSubjectLeftHanded, () => ppSettings?.Flip ?? false, () => ppSettings?.Mirror ?? false);
            }
            else
            {
                this._processor = new PressureDataProcessor(PressureDataFilterType.None, new double[] { }, Length2d.Zero, isSubjectLeftHanded, () => false, () => false);
            }

            this._buffer = buffer;
            // Subscribing last means the handler never runs before _processor is assigned.
            buffer.LastDataSample += this.HandleNewLastDataSample;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Without unsubscribing, the buffer keeps a reference to this instance and keeps
            // delivering samples to it.
            this._buffer.LastDataSample -= this.HandleNewLastDataSample;
        }

        private void HandleNewLastDataSample(PressureSample sample)
        {
            // In this debug mode, filter parameters are re-read from hardware settings on every
            // sample, so edits apply while data is streaming.
            if (this._debugSettings.UseLiveCustomPressurePadFilter)
            {
                 var matchingPressurePads = this._hardwareSettings.PressurePads.Where(p => p.Equals(this._pressurePlateIdentifer)).ToList();
                 if (matchingPressurePads.Any() && matchingPressurePads.Count == 1)
                 {
                     // If the pad has no AreaNoiseFilter2D, the processor's parameters are set to
                     // null.
                     this._processor.FilterParameters = matchingPressurePads.First().AreaNoiseFilter2D?.Parameters;
                 }
            }

            var processed = this._processor.Process(sample);
            // Every sample is processed, even when no handler is attached to receive the result.
            this.ProcessedData?.Invoke(processed);
        }
    }
}
