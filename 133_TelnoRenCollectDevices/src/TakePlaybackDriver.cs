/*
 * Imports a recorded take from a file and derives its duration so that playback time loops over
 * it. LoadTake runs once and ignores later calls. It sets the duration to the later of the last
 * force plate sample time and the last pressure pad timestamp. Time then wraps the
 * TimeUtils.SafeTickCount ticks onto that duration with a modulo. Dispose only clears the Take
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.ExportImport;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Collect.Devices
{
    internal class TakePlaybackDriver : IDisposable
    {
        public readonly string TakeFilepath;
        public ITake Take;

        bool _initialized;
        TimeSpan _takeDuration;

        public TakePlaybackDriver(string takeFilepath)
        {
            TakeFilepath = takeFilepath;
        }

        public TimeSpan Time
        {
            // Requires LoadTake first. Before it runs, or when both data sources are empty, the
            // duration is zero ticks and the modulo throws DivideByZeroException. Example: 25 s of
            // ticks on a 10 s take gives 5 s.
            get{ return TimeSpan.FromTicks(TimeUtils.SafeTickCount.Ticks % _takeDuration.Ticks);}
        }

        public void LoadTake()
        {
            if (_initialized)
                return;

            Take = TakeImporter.ImportTakeV1(TakeFilepath, null);

            var fp = Take.Data.ForcePlate;
            IList<DataInfo> fpSamples = new List<DataInfo>();
            if (fp != null)
            {
                fpSamples = Take.Data.ForcePlate.GetData(4).Elements;
            }
            var fpDuration = (fpSamples.Count > 0) ? (fpSamples.Last().Time.Ticks) : 0;
            // LastOrDefault only covers an empty sample list, so PressurePad itself must not be
            // null.
            var lastPressurePadSample = Take.Data.PressurePad.Samples.LastOrDefault();
            var ppDuration = (lastPressurePadSample != null) ? (lastPressurePadSample.TimeStamp.Ticks) : 0;
            _takeDuration = TimeSpan.FromTicks(Math.Max(fpDuration, ppDuration));
            
            _initialized = true;
        }

        public MotionPlateVersion SensorPlateVersion
        {
            // Throws NullReferenceException if read before LoadTake or after Dispose, since Take
            // is null then.
            get{ return MotionPlateSpecifications.GetFromVersionNumber(Take.Data.MotionPlateVersion);}
        }

        public void Dispose()
        {
            Take = null;
        }
    }
}
