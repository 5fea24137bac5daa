using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ZalreTro
{
    /// <summary>
    /// Base of the acquisition devices. A device is initialized with a copy of its settings
    /// (the run settings), then <see cref="start"/> runs <see cref="acquireData"/> on its own
    /// thread, which fills the frame buffers until <see cref="stop"/>. Frames handed to the user
    /// are calibrated (when WriteCalibrated is set) and transformed by the settings' mask.
    /// </summary>
    public abstract class AAcquisitionDevice : IDevice, IMxSerializable
    {
        /// <summary>
        /// Most frames kept in the internal (raw) frame buffer.
        /// </summary>
        protected const int INTERNAL_BUFFER_SIZE = 1000;

        protected DeviceSettings settings;
        protected DeviceSettings runSettings;
        protected AcquisitionDeviceState _deviceState = AcquisitionDeviceState.Uninitialized;
        protected Exception _lastError;
        protected readonly Queue<IDataFrame> _userFrameBuffer = new Queue<IDataFrame>();
        protected readonly Queue<IDataFrame> _internalFrameBuffer = new Queue<IDataFrame>();
        protected long _totalFramesReceived;
        protected long _totalFramesToUser;

        private Thread acquisitionThread;

        protected AAcquisitionDevice(DeviceSettings settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Copy for CloneDevice: the settings are cloned, the copy starts Uninitialized.
        /// </summary>
        protected AAcquisitionDevice(AAcquisitionDevice device)
        {
            this.settings = device.settings == null ? null : (DeviceSettings)device.settings.CloneSettings();
            this.Name = device.Name;
        }

        protected AAcquisitionDevice(MxSerializationInfo info, MxSerializationType type)
        {
            if (info.ContainsName("Name"))
                this.Name = info.GetString("Name");
            this.settings = (DeviceSettings)info.GetValue("Settings");
        }

        public string Name { get; set; }

        public AcquisitionDeviceState DeviceState
        {
            get { return _deviceState; }
        }

        public Exception LastError
        {
            get { return _lastError; }
        }

        public DeviceSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        protected DeviceSettings RunSettings
        {
            get { return runSettings; }
        }

        /// <summary>
        /// Takes a copy of the settings to run with and clears the buffers. Returns 0.
        /// </summary>
        public virtual int initialize()
        {
            runSettings = (DeviceSettings)settings.CloneSettings();
            clearBuffer();
            _totalFramesReceived = 0;
            _totalFramesToUser = 0;
            return 0;
        }

        public abstract int disconnect();

        public abstract IDevice CloneDevice();

        /// <summary>
        /// Reads one frame from the device while it is initialized but not started.
        /// </summary>
        internal abstract PixelFrame ReadRawFrame();

        /// <summary>
        /// Acquisition loop; runs on its own thread while the device is Started.
        /// </summary>
        protected abstract void acquireData();

        /// <summary>
        /// Starts the acquisition thread once; returns 0, or -1 when the device is not initialized.
        /// </summary>
        public int start()
        {
            if (_deviceState == AcquisitionDeviceState.Started || _deviceState == AcquisitionDeviceState.Starting)
                return 0;
            if (_deviceState != AcquisitionDeviceState.Initialized)
            {
                _lastError = new ImproperDeviceStateException();
                return -1;
            }
            _deviceState = AcquisitionDeviceState.Starting;
            acquisitionThread = new Thread(acquireData);
            acquisitionThread.IsBackground = true;
            acquisitionThread.Priority = runSettings.DevicePriority;
            _deviceState = AcquisitionDeviceState.Started;
            acquisitionThread.Start();
            return 0;
        }

        /// <summary>
        /// Ends the acquisition thread and waits for it; the device is Initialized again unless
        /// the loop failed. Returns -1 when the device was not started.
        /// </summary>
        public int stop()
        {
            if (_deviceState != AcquisitionDeviceState.Started && _deviceState != AcquisitionDeviceState.Starting)
            {
                _lastError = new ImproperDeviceStateException();
                return -1;
            }
            _deviceState = AcquisitionDeviceState.Stopping;
            Thread thread = acquisitionThread;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
            acquisitionThread = null;
            if (_deviceState == AcquisitionDeviceState.Stopping)
                _deviceState = AcquisitionDeviceState.Initialized;
            return 0;
        }

        public int bufferCount()
        {
            if (UsesInternalBuffer)
            {
                lock (_internalFrameBuffer)
                    return _internalFrameBuffer.Count > 0 ? 1 : 0;
            }
            lock (_userFrameBuffer)
                return _userFrameBuffer.Count;
        }

        public void clearBuffer()
        {
            lock (_userFrameBuffer)
                _userFrameBuffer.Clear();
            lock (_internalFrameBuffer)
                _internalFrameBuffer.Clear();
        }

        /// <summary>
        /// Before start, reads a frame from the device (blocking); after, takes the next buffered
        /// frame, or null when there is none.
        /// </summary>
        public IDataFrame readOne()
        {
            if (_deviceState == AcquisitionDeviceState.Initialized)
            {
                PixelFrame frame = ReadRawFrame();
                if (frame != null)
                {
                    lock (_internalFrameBuffer)
                        _internalFrameBuffer.Clear();
                }
                return frame == null ? null : PrepareForUser(frame);
            }
            IDataFrame[] frames = TakeFrames(false);
            return frames == null ? null : frames[0];
        }

        public bool hasMore()
        {
            return bufferCount() > 0;
        }

        public IDataFrame[] getAll()
        {
            return TakeFrames(true);
        }

        public IDataFrame getLast()
        {
            IDataFrame frame = null;
            if (UsesInternalBuffer)
            {
                lock (_internalFrameBuffer)
                    frame = _internalFrameBuffer.LastOrDefault();
            }
            else
            {
                lock (_userFrameBuffer)
                    frame = _userFrameBuffer.LastOrDefault();
            }
            return frame == null ? null : PrepareForUser(frame);
        }

        public IDataFrame getFirst()
        {
            IDataFrame frame = null;
            if (UsesInternalBuffer)
            {
                lock (_internalFrameBuffer)
                    frame = _internalFrameBuffer.LastOrDefault();
            }
            else
            {
                lock (_userFrameBuffer)
                    frame = _userFrameBuffer.Count > 0 ? _userFrameBuffer.Peek() : null;
            }
            return frame == null ? null : PrepareForUser(frame);
        }

        public virtual void GetObjectData(MxSerializationInfo info, MxSerializationType type)
        {
            info.AddValue("Name", Name);
            info.AddValue("Settings", settings);
        }

        /// <summary>
        /// Reads a device (with its settings) written by <see cref="BinarySerializer"/>.
        /// </summary>
        public static AAcquisitionDevice loadFromStream(Stream stream)
        {
            return new BinarySerializer().Deserialize(stream) as AAcquisitionDevice;
        }

        /// <summary>
        /// In single-frame mode only the newest raw frame counts; older ones are dropped.
        /// </summary>
        private bool UsesInternalBuffer
        {
            get { return runSettings != null && runSettings.ReadingMode == MexReadingMode.SingleFrame; }
        }

        private IDataFrame[] TakeFrames(bool all)
        {
            List<IDataFrame> taken = new List<IDataFrame>();
            if (UsesInternalBuffer)
            {
                lock (_internalFrameBuffer)
                {
                    if (_internalFrameBuffer.Count > 0)
                        taken.Add(_internalFrameBuffer.Last());
                    _internalFrameBuffer.Clear();
                }
            }
            else
            {
                lock (_userFrameBuffer)
                {
                    while (_userFrameBuffer.Count > 0 && (all || taken.Count == 0))
                        taken.Add(_userFrameBuffer.Dequeue());
                }
            }
            if (taken.Count == 0)
                return null;
            return taken.Select(PrepareForUser).ToArray();
        }

        /// <summary>
        /// Calibrates a copy of the frame when the run settings ask for it, then applies the
        /// transformation mask.
        /// </summary>
        private IDataFrame PrepareForUser(IDataFrame frame)
        {
            DeviceSettings s = runSettings ?? settings;
            if (s == null)
                return frame;
            if (s.WriteCalibrated && (s.BoxCal != null || s.Cal != null))
            {
                frame = frame.Clone();
                if (s.BoxCal != null)
                    s.BoxCal.calibrate(frame);
                if (s.Cal != null)
                    s.Cal.calibrate(frame);
            }
            if (s.TransformMask != null)
                frame = s.TransformMask.apply(frame);
            return frame;
        }
    }
}
