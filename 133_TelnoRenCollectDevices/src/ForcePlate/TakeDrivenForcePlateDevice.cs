/*
 * Plays back force plate data from a recorded take as if it came from a live device. SetDriver
 * supplies the playback driver. Each Read, under the same instance lock, collects the take samples
 * whose time falls between the previous and the current playback position and restamps them onto
 * the wall-clock tick count. Start and Stop only toggle Measuring, which State reports.
 * Zero-setting only flags IsZeroSet and raises ZeroSetPerformed, while the zero-set masses stay at
 * zero kilograms.
 */
using TelnoRen.Collect.Common;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Units;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Time;
using System;
using System.Linq;

namespace TelnoRen.Collect.Devices.ForcePlate
{
    class TakeDrivenForcePlateDevice : IForcePlateDevice
    {
        /// <summary>
        /// One zero-kilogram entry per channel, returned by GetZeroSetData as the array itself.
        /// </summary>
        private readonly SIMass[] _zeroSetData;
        /// <summary>
        /// Take time reached by the last Read; null until the first Read with a driver, which only
        /// records it.
        /// </summary>
        private TimeSpan? _prevTime;

        private TakePlaybackDriver _takeDriver;

        /// <summary>
        /// A new instance already reports driver, library, connection and readiness as true, with
        /// nothing to open.
        /// </summary>
        internal TakeDrivenForcePlateDevice()
        {
            IsDriverInstalled = true;
            IsLibraryInstalled = true;
            IsDeviceConnected = true;
            Ready = true;

            _zeroSetData = new SIMass[ForcePlateHelper.NumChannels];
            for (var i = 0; i < _zeroSetData.Length; i++)
            {
                _zeroSetData[i] = SIMass.FromKilograms(0);
            }
        }

        internal void SetDriver(TakePlaybackDriver driver)
        {
            // Taking the same lock as Read keeps a driver swap from landing in the middle of a
            // window.
            lock (DataLock)
            {
                try
                {
                    _takeDriver = driver;
                }
                catch (Exception e)
                {
                    Log.Collect.Error("TakeDrivenForcePlateDevice.SetTake(): " + e);
                }
            }
        }

        /// <summary>
        /// Locks on the instance itself, shared by SetDriver and Read.
        /// </summary>
        private object DataLock
        {
            get
            {
                return this;
            }
        }

        public void Dispose()
        {

        }

        public void Initialize()
        {
            
        }

        public int SampleRate
        {
            get;
            set;
        }

        public bool Measuring
        {
            get;
            set;
        }

        public bool Ready
        {
            get;
            private set;
        }

        public ForcePlateDeviceState State
        {
            get
            {
                if (!Measuring)
                {
                    return ForcePlateDeviceState.Initialized;
                }
                return ForcePlateDeviceState.Running;
            }
        }

        public bool IsZeroSet
        {
            get;
            private set;
        }

        public int NumPhysicalDevices
        {
            get
            {
                return 0;
            }
        }

        public bool IsDeviceConnected
        {
            get;
            private set;
        }

        public bool IsDriverInstalled
        {
            get;
            private set;
        }

        public bool IsLibraryInstalled
        {
            get;
            private set;
        }

        public event DeviceEventHandler ZeroSetPerformed;

        public void Reset()
        {
            
        }

        public void Start()
        {
            Measuring = true;
        }

        public void Stop()
        {
            Measuring = false;
        }

        public IDataVector[] Read(TimeSpan timeout)
        {
            lock (DataLock)
            {
                // Without a driver the call returns null rather than an array of empty vectors.
                if (_takeDriver == null)
                {
                    return null;
                }

                var nowTakeTime = _takeDriver.Time;

                // The wall-clock tick count taken here anchors the restamping below.
                var now = TimeUtils.SafeTickCount;
                var takePlaybackWindow = new TimeInterval(_prevTime.GetValueOrDefault(), nowTakeTime);

                // The first call only primes _prevTime. A zero or negative window, when playback
                // is paused or moved back, also resets the start to the current position and
                // returns null, so a backward jump starts a fresh window instead of reading a
                // reversed one.
                if (!_prevTime.HasValue || takePlaybackWindow.Duration <= TimeSpan.Zero)
                {
                    _prevTime = nowTakeTime;
                    return null;
                }

                var result = new IDataVector[ForcePlateHelper.NumChannels];
                for (var i = 0; i < result.Length; i++)
                {
                    // Reserved channels get an empty vector so the array keeps one slot per
                    // channel index.
                    if (ForcePlateHelper.IsReserved(i))
                    {
                        result[i] = new DataVector();
                    }
                    else
                    {
                        var currentChannelSamples = _takeDriver.Take.Data.ForcePlate.GetData(i).Elements;
                        // The window is half-open: a sample exactly at the previous position went
                        // out with the last call, and one exactly at the current position belongs
                        // to this call.
                        var samplesInWindow = currentChannelSamples.Where((sample) => sample.Time > _prevTime.Value && sample.Time <= nowTakeTime).ToList();
                        for (int j = 0; j < samplesInWindow.Count; j++)
                        {
                            var sample = samplesInWindow[j];
                            var sampleTime = sample.Time;
                            // Keeps each sample's distance from the playback head. Example: with
                            // the tick count at 10 s, take time at 3.0 s and a sample at 2.9 s,
                            // the sample is stamped 9.9 s.
                            var mappedTime = now - (nowTakeTime - sampleTime);
                            samplesInWindow[j] = new DataInfo(sample.Unit, sample.Value, mappedTime);
                        }
                        result[i] = new DataVector(samplesInWindow);
                    }
                }

                // The window start advances only after every channel has used the old one.
                _prevTime = nowTakeTime;
                return result;
            }
        }

        public SIMass[] GetZeroSetData()
        {
            return _zeroSetData;
        }

        public string GetSerialNumber(FPPhysicalDevice physicalDevice)
        {
            return "N/A";
        }

        /// <summary>
        /// No offsets are measured; the call only sets the flag and notifies listeners.
        /// </summary>
        public void ZeroSet()
        {
            IsZeroSet = true;

            if (ZeroSetPerformed != null)
            {
                ZeroSetPerformed();
            }
        }
    }
}
