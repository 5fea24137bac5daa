/*
 * Loads a recorded take file and prepares it for simulated playback under an active sensor plate
 * version: the override when one is given, otherwise the version stored in the take. The
 * constructor writes that version into the take and drops force or pressure data the active
 * version lacks. It converts or re-filters the remaining data when the recorded and active
 * hardware differ, and records the time span the frames cover. GetTime then maps a running
 * precision clock into that span by wrapping, so playback loops.
 */
using System;
using System.Linq;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.TimeLine;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Utilities.Math;
using TelnoRen.Utilities.Time;
using PressureData = MelraLin.Collect.Core.PressurePad.PressureData;

namespace TelnoRen.Model.Collect
{
    public sealed class TakePlaybackDriver : ITakePlaybackDriver, IDisposable
    {
        public TakePlaybackDriver(HardwareSettings hardwareSettings,
                                  System.IO.FileInfo takeFilePath,
                                  IFileDeleteHelper fileDeleteHelper,
                                  IFileStorageService fileStorageService,
                                  ITakeDataFilesService takeDataFilesService,
                                  int? overrideSensorPlateVersion)
        {
            ArgumentNullException.ThrowIfNull(fileDeleteHelper);
            ArgumentNullException.ThrowIfNull(fileStorageService);
            ArgumentNullException.ThrowIfNull(takeDataFilesService);

            TakeFilePath = takeFilePath ?? throw new ArgumentNullException(nameof(takeFilePath));

            if (!System.IO.File.Exists(TakeFilePath.FullName))
            {
                throw new System.IO.FileNotFoundException("File not found", TakeFilePath.FullName);
            }

            var take = TakeImporterFactory.Create(fileDeleteHelper, takeDataFilesService, fileStorageService).Load(TakeFilePath);
            Take = take;

            // The stored version passed here is null when the take has no sensor plate data.
            var takesFileSensorPlateVersion = SensorPlateVersions.GetFromVersionNumber(Take.Entity.Data.SensorPlate?.Version);
            var activeSensorPlateVersion = overrideSensorPlateVersion is not null ? SensorPlateVersions.GetFromVersionNumber(overrideSensorPlateVersion.Value) : takesFileSensorPlateVersion;

            if (Take.Entity.Data.SensorPlate == null)
            {
                Take.Entity.Data.SensorPlate = new SensorPlateData();
            }

            // Written before the data loops, so SensorPlateVersion later reports the active
            // version rather than the recorded one.
            Take.Entity.Data.SensorPlate.Version = activeSensorPlateVersion.Version;

            if (activeSensorPlateVersion.ForcePlate == null)
            {
                Take.DataFromFiles.ForceDataList.Clear();
            }

            // Each non-null entry is replaced by a new ForceDataWithId that keeps its device and
            // layout ids. It holds either data converted to the active data version or the same
            // data.
            for (var i = 0; i < Take.DataFromFiles.ForceDataList.Count; i++)
            {
                var fd = Take.DataFromFiles.ForceDataList[i];
                if (fd == null)
                {
                    continue;
                }

                // We need to alter the data version when simulated, so we dont get weird filter noise etc
                if (activeSensorPlateVersion.ForcePlate != null && takesFileSensorPlateVersion.ForcePlate != null && activeSensorPlateVersion.ForcePlate.DataVersion != takesFileSensorPlateVersion.ForcePlate.DataVersion)
                {
                    var forceData = ForcePlateHelper.ConvertSamples(fd.Data, activeSensorPlateVersion.ForcePlate.DataVersion);
                    Take.DataFromFiles.ForceDataList[i] = new ForceDataWithId(forceData, fd.DeviceId, fd.LayoutId);
                }
                else
                {
                    Take.DataFromFiles.ForceDataList[i] = new ForceDataWithId(fd.Data, fd.DeviceId, fd.LayoutId);
                }

                // GetTime(clock) = clock.Ticks % TakeEndTime, so track the first/last frame time of the take
                // to bound the playback interval.
                var forceFrames = fd.Data.GetFrames();
                // An entry with no frames contributes 0 to both bounds.
                var t0 = forceFrames.Count > 0 ? forceFrames[0].Time.Ticks : 0L;
                var t1 = forceFrames.Count > 0 ? forceFrames[^1].Time.Ticks : 0L;
                // TakeStartTime starts at zero, so Min lowers it only for negative frame times.
                // For example, frames from 0.5 s to 12 s leave it at zero and raise TakeEndTime to
                // 12 s.
                TakeStartTime = TakeStartTime.Min(TimeSpan.FromTicks(t0));
                TakeEndTime = TakeEndTime.Max(TimeSpan.FromTicks(t1));
            }

            // After this clear, the loop below runs only when the active version has a pressure
            // pad, so activeSensorPlateVersion.PressurePad is non-null inside it.
            if (activeSensorPlateVersion.PressurePad == null)
            {
                Take.DataFromFiles.PressureDataList.Clear();
            }

            for (var i = 0; i < take.DataFromFiles.PressureDataList.Count; i++)
            {
                var pp = take.DataFromFiles.PressureDataList[i];

                if (pp?.Data == null)
                {
                    continue;
                }

                // Bound the playback interval the same way as for the force plate above.
                long firstT = 0L;
                long lastT = 0L;
                var rawSamples = pp.Data.Samples;
                // Only a difference in the pressure pad version triggers this branch, and only when
                // the recorded version has a pressure pad.
                if (takesFileSensorPlateVersion.PressurePad != null && !activeSensorPlateVersion.PressurePad.Equals(takesFileSensorPlateVersion.PressurePad))
                {
                    // If we have changed the data version of the pressure pad then we need to specify some optional settings
                    var filterConfiguration = takesFileSensorPlateVersion.PressurePad.DefaultFilterConfig;
                    // This changes the shared HardwareSettings entry for the pad's device. The
                    // custom noise filter taken from the recorded pad's default configuration
                    // therefore stays set after the constructor returns.
                    var _config = hardwareSettings.GetOrCreatePressurePadSettings(pp.DeviceId);
                    _config.UseCustomFilterNoise = true;
                    _config.CustomFilterTypeNoise = filterConfiguration.NoiseFilter.FilterType;
                    if (filterConfiguration.NoiseFilter.FilterParameters != null)
                    {
                        _config.CustomFilterValueNoise = new AreaNoiseFilter2DParameters(filterConfiguration.NoiseFilter.FilterParameters);
                    }

                    // Samples are rebuilt with the recorded pad's filter configuration, keeping
                    // the original flip and mirror flags.
                    var pressureData = new PressureData(rawSamples, filterConfiguration, pp.Data.Flip, pp.Data.Mirror);
                    take.DataFromFiles.PressureDataList[i] = new PressureDataWithPlateId(pressureData, pp.DeviceId, pp.LayoutId);
                }
                else
                {
                    take.DataFromFiles.PressureDataList[i] = new PressureDataWithPlateId(pp.Data, pp.DeviceId, pp.LayoutId);
                }

                // Bounds come from the raw samples read before any rebuild; an empty sample list
                // contributes 0.
                if (rawSamples.Count > 0)
                {
                    firstT = rawSamples.First().Time.Ticks;
                    lastT = rawSamples.Last().Time.Ticks;
                }

                TakeStartTime = TakeStartTime.Min(TimeSpan.FromTicks(firstT));
                TakeEndTime = TakeEndTime.Max(TimeSpan.FromTicks(lastT));
            }
        }

        /// <summary> The path to the take file that is to be played.</summary>
        public System.IO.FileInfo TakeFilePath { get; }

        /// <summary>The take that has been loaded and is being played.</summary>
        public ITakeWithData Take { get; }

        public TimeSpan TakeStartTime { get; }

        public TimeSpan TakeEndTime { get; }

        public TimeSpan GetTime(IPrecisionClock clock)
        {
            // Guards the modulo below, which would divide by zero when no data set a positive end
            // time.
            if (TakeEndTime == TimeSpan.Zero)
            {
                return TimeSpan.Zero;
            }

            // Wraps the clock into the range from zero up to TakeEndTime: with an end of 10 s, a
            // clock reading of 23 s gives 3 s.
            return TimeSpan.FromTicks(clock.GetTimeSpan().Ticks % TakeEndTime.Ticks);
        }

        public ISensorPlateVersion SensorPlateVersion => SensorPlateVersions.GetFromVersionNumber(Take.Entity.Data.SensorPlate?.Version);

        private bool _isDisposed;

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // No resources are released here; the call only marks the driver as disposed.
            try
            {
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
