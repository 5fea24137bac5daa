/*
 * Presents a Ximea camera through the shared video streamer interface: read-only state properties
 * (frame rates, open and started flags, sample time base), Open/Start/Stop/Close lifecycle calls,
 * and DeviceLost and DeviceFoundAgain events. Event subscription uses lock-free compare-and-swap
 * loops, and disposal sets a flag under a private lock object.
 */
using System;
using TelnoRen.Utilities.Time;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Ximea.Error;
using TelnoRen.Video.Ximea.Interop;
using System.Threading;
using IVideoErrorOwner = TelnoRen.Video.Common.IVideoErrorOwner;

namespace TelnoRen.Video.Ximea
{
    public class XimeaVideoStreamer : Common.IVideoSourceStreamer, IXimeaConfigurator, IDisposable
    {
        public XimeaVideoStreamer(ISCLogger logger, IVideoErrorOwner owner, VideoSourceXimea videosource, IPrecisionClock systemClock, IVideoFrameCollectorLockable videoFrameCollector)
        {
        }
        /// <summary>
        /// Every state property has a private setter, so only this class can change these values
        /// and callers can only read them.
        /// </summary>
        public double MaxFrameRate
        {
            get;
            private set;
        }

        public double CurrentFrameRate
        {
            get;
            private set;
        }

        public bool IsStarted
        {
            get;
            private set;
        }

        public bool IsOpen
        {
            get;
            private set;
        }

        public TimeSpan MediaSamplesTimeOffset
        {
            get;
            private set;
        }

        public TimeBaseEnum MediaSamplesTimeType
        {
            get;
            private set;
        }

        /// <summary>
        /// _syncRoot guards _disposing, and Dispose writes that flag while holding the lock.
        /// </summary>
        private readonly object _syncRoot = new object();
        private bool _disposing = false;

        /// <summary>
        /// This explicit implementation forwards to the public Dispose, so disposing through the
        /// interface or through the class sets the same flag.
        /// </summary>
        void Common.IVideoSourceStreamer.Dispose()
        {
            this.Dispose();
        }

        public void Open()
        {
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Close()
        {
        }

        /// <summary>
        /// The backing delegate for DeviceLost; it is replaced only through the compare-and-swap
        /// loops below.
        /// </summary>
        private Action<VideoSource> DeviceLost_backing;
        public event Action<VideoSource> DeviceLost
        {
            add
            {
                Action<VideoSource> _backing;
                Action<VideoSource> _dbtemp_addition;
                // Builds the combined delegate from a snapshot and publishes it only if the field
                // still holds that snapshot. If another thread subscribed in between,
                // CompareExchange returns the newer value and the loop retries, so no subscription
                // is lost. Delegates are immutable, so += creates a new instance and leaves the
                // snapshot unchanged.
                do
                {
                    _backing = this.DeviceLost_backing;
                    _dbtemp_addition = _backing;
                    _dbtemp_addition += value;
                } while (Interlocked.CompareExchange(ref this.DeviceLost_backing, _dbtemp_addition, _backing) != _backing);
            }
            remove
            {
                Action<VideoSource> _backing;
                Action<VideoSource> _dbtemp_subtraction;
                // Uses the same retry scheme for removal. Removing a handler that is not
                // subscribed leaves the delegate as it was, and removing the last handler sets the
                // field to null.
                do
                {
                    _backing = this.DeviceLost_backing;
                    _dbtemp_subtraction = _backing;
                    _dbtemp_subtraction -= value;
                } while (Interlocked.CompareExchange(ref this.DeviceLost_backing, _dbtemp_subtraction, _backing) != _backing);
            }
        }

        /// <summary>
        /// The backing delegate for DeviceFoundAgain, updated with the same lock-free pattern as
        /// DeviceLost.
        /// </summary>
        private Action<VideoSource> DeviceFoundAgain_backing;
        public event Action<VideoSource> DeviceFoundAgain
        {
            add
            {
                Action<VideoSource> _backing;
                Action<VideoSource> _dbtemp_addition;
                do
                {
                    _backing = this.DeviceFoundAgain_backing;
                    _dbtemp_addition = _backing;
                    _dbtemp_addition += value;
                } while (Interlocked.CompareExchange(ref this.DeviceFoundAgain_backing, _dbtemp_addition, _backing) != _backing);
            }
            remove
            {
                Action<VideoSource> _backing;
                Action<VideoSource> _dbtemp_subtraction;
                do
                {
                    _backing = this.DeviceFoundAgain_backing;
                    _dbtemp_subtraction = _backing;
                    _dbtemp_subtraction -= value;
                } while (Interlocked.CompareExchange(ref this.DeviceFoundAgain_backing, _dbtemp_subtraction, _backing) != _backing);
            }
        }

        /// <summary>
        /// Only sets _disposing; a repeated call just sets the flag to true again.
        /// </summary>
        public void Dispose()
        {
            lock (this._syncRoot)
            {
                this._disposing = true;
            }
        }
    }
}
