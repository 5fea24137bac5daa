/*
 * Simulates a force plate by filling one ring buffer per channel with random mass readings every
 * 100 ms, or with zeros in the no-person variant. Initialize must run first, because it creates
 * the buffers, the zero-set array and the timer that Start, Stop, Read and Dispose use. Each timer
 * tick stops the timer, appends one timestamped sample per non-reserved channel under the shared
 * lock, signals the wait handle and restarts the timer while sampling is on. Read blocks on that
 * signal, copies every channel out and clears the buffers, so each sample is returned at most
 * once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using TelnoRen.Collect.Common;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Utilities.Time;
using Timer = System.Timers.Timer;

namespace TelnoRen.Collect.Devices.ForcePlate
{
    public class ForcePlateTestDevice : IForcePlateDevice, IDisposable
    {
        /// <summary>
        /// Auto-reset signal set after each new sample; a successful wait in Read consumes it, so
        /// one Read answers any number of ticks since the last one.
        /// </summary>
        private readonly AutoResetEvent _dataMonitor;

        private const int PollPeriodMillis = 100;
        private RingDataVector[] _buffer;
        private TimeSpan _lastTime;
        private Timer _sampleTimer;
        private Random _rand;

        private bool _isDeviceConnected = true;
        private volatile bool _sampling;
        /// <summary>
        /// Filled with zero kilograms per channel by Initialize; ZeroSet never changes these
        /// values.
        /// </summary>
        private SIMass[] _zeroSetData;

        #region Events
        #region ZeroSetPerformed Event

        /// <summary>
        /// Fires when ZeroSet is performed.
        /// </summary>
        public event DeviceEventHandler ZeroSetPerformed;

        #endregion
        #endregion

        #region Constructors

        public ForcePlateTestDevice()
        {
            _dataMonitor = new AutoResetEvent(false);
            // Equal to the poll period, so SampleRate is 100 and each channel buffer is created
            // with 500 slots.
            SampleRate = PollPeriodMillis;
        }

        #endregion Constructors

        private object DataLock
        {
            // The instance itself is the lock, and the lock is re-entrant, so the nested lock in
            // LoadIntoBuffer inside MyTimerElapsed does not deadlock.
            get { return this; }
        }

        #region Implementation of IDataDevice

        public void Dispose()
        {
            //release the sample timer and the data wait handle
            if (_sampleTimer != null)
            {
                // Stop runs only when Initialize has created the timer; the wait handle is closed
                // in either case.
                Stop();
                _sampleTimer.Dispose();
            }
            _dataMonitor.Close();
        }

        /// <summary>
        /// How often we poll for new results.
        /// </summary>
        public int SampleRate { get; private set; }

        #endregion

        #region Implementation of IForcePlateDevice

        public bool Measuring
        {
            get { return _sampleTimer != null && _sampleTimer.Enabled; }
        }

        public bool Ready
        {
            get { return true; }
        }

        public ForcePlateDeviceState State
        {
            get { return Measuring ? ForcePlateDeviceState.Measuring : ForcePlateDeviceState.Idle; }
        }

        public bool IsZeroSet { get; private set; }
        #endregion

        #region Implementation of IDevice

        public int NumPhysicalDevices
        {
            get { return 1; }
        }

        public bool IsDeviceConnected
        {
            get { return _isDeviceConnected; }
            set { _isDeviceConnected = value;}
        }

        public bool IsDriverInstalled { get; set; }
        public bool IsLibraryInstalled { get; set; }

        #endregion

        #region Implementation of ITestDataDevice

        public void Reset()
        {
            FlushBuffer();
        }

        public void Start()
        {
            _sampleTimer.Elapsed += MyTimerElapsed;
            _sampling = true;
            _sampleTimer.Start();
        }

        public void Stop()
        {
            lock (DataLock)
            {
                // Clearing the flag under the same lock the tick handler takes before restarting
                // means a tick already running sees false and leaves the timer stopped.
                _sampling = false;
                _sampleTimer.Stop();
            }
        }

        public IDataVector[] Read(TimeSpan timeout)
        {
            //Make sure we have some data available before proceeding...
            if (!_dataMonitor.WaitOne(timeout))
            {
                // Null, not an empty array, signals that no sample arrived within the timeout.
                return null;
            }

            lock (DataLock)
            {
                // Returns one vector per channel, including reserved channels, which stay empty.
                DataVector[] ret = new DataVector[_buffer.Length];

                for (int i = 0; i < _buffer.Length; i++)
                {
                    var converted = new DataVector();
                    converted.AddRange(_buffer[i]);
                    ret[i] = converted;
                }

                // Clearing inside the same lock as the copy ensures no tick adds a sample between
                // them that would be lost.
                FlushBuffer();

                return ret;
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

        public void ZeroSet()
        {
            // Only the flag and the event change; GetZeroSetData still returns the zeros set by
            // Initialize.
            IsZeroSet = true;
            if (ZeroSetPerformed != null)
            {
                ZeroSetPerformed();
            }
        }

        public void SetSerialNumber(FPPhysicalDevice physicalDevice, string serialNumber)
        {
        }

        #endregion Implementation of ITestDataDevice

        private void FlushBuffer()
        {
            lock (DataLock)
            {
                if (_buffer != null)
                {
                    foreach (RingDataVector ch in _buffer)
                    {
                        ch.Clear();
                    }
                }
            }
        }

        #region Implementation of IDataAgnosticDevice

        public void Initialize()
        {
            _buffer = new RingDataVector[ForcePlateHelper.NumChannels];

            for (int i = 0; i < _buffer.Length; i++)
            {
                // 100 * 5 gives 500 slots per channel.
                _buffer[i] = new RingDataVector(SampleRate * 5);
            }

            _zeroSetData = new SIMass[ForcePlateHelper.NumChannels];

            for (int i = 0; i < _zeroSetData.Length; i++)
            {
                _zeroSetData[i] = SIMass.FromKilograms(0);
            }

            _sampleTimer = new Timer(PollPeriodMillis);
            _sampleTimer.Elapsed += MyTimerElapsed;
            // Seeded from the truncated current tick count.
            _rand = new Random((int)DateTime.Now.Ticks);
        }

        void MyTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Timer t = sender as Timer;
            if (t != null)
            {
                // Pausing the timer while the buffer loads keeps a slow tick from overlapping the
                // next one.
                t.Stop();
            }
 
            lock (DataLock)
            {
                LoadIntoBuffer(_buffer);
            }

            lock (DataLock)
            {
                if (t != null && _sampling)
                {
                    t.Start();
                }
            }
        }

        private void LoadIntoBuffer(RingDataVector[] buffer)
        {
            TimeSpan now;

            lock (DataLock)
            {
                // Read under the lock so the compare with _lastTime and its update happen as one
                // step.
                now = TimeUtils.SafeTickCount;

                //Do not add duplicate data.
                if (now == _lastTime)
                {
                    // Returns without signalling, so Read is not woken for a tick that added
                    // nothing.
                    return;
                }

                _lastTime = now;

                AddToRingBuffer(buffer, now);
            }

            // Signalled outside the lock, after the samples are already in the buffer, so a woken
            // Read finds them.
            _dataMonitor.Set();
        }

        #endregion

        protected virtual void AddToRingBuffer(RingDataVector[] buffer, TimeSpan time)
        {
            // Each enum value is used directly as a buffer index, so every non-reserved channel
            // value must be below NumChannels.
            foreach (int channel in Enum.GetValues(typeof(ForcePlateHelper.Channels)))
            {
                if (ForcePlateHelper.IsReserved(channel))
                {
                    continue;
                }


                double value = 0;
                if (ForcePlateHelper.IsVertical(channel))
                {
                    // Next has an exclusive upper bound, so vertical channels get whole numbers
                    // from 15 to 29.
                    value = _rand.Next(15, 30);
                }
                else if( ForcePlateHelper.IsHorizontal(channel))
                {
                    // Horizontal channels get -5 to 4, and channels that are neither stay at 0.
                    value = _rand.Next(-5, 5);
                }

                DataInfo entry = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.SIMass), value, time);
                buffer[channel].Add(entry);
            }
        }
    }

    public class ForcePlateWithNoPersonTestDevice : ForcePlateTestDevice
    {
        /// <summary>
        /// Keeps the base timing and buffering but writes 0 on every non-reserved channel.
        /// </summary>
        protected override void AddToRingBuffer(RingDataVector[] buffer, TimeSpan time)
        {
            foreach (int channel in Enum.GetValues(typeof(ForcePlateHelper.Channels)))
            {
                if (ForcePlateHelper.IsReserved(channel))
                {
                    continue;
                }

                DataInfo entry = new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.SIMass), 0, time);
                buffer[channel].Add(entry);
            }
        }
    }
}
