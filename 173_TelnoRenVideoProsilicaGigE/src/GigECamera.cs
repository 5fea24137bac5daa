/*
 * Wraps one GigE camera driven through the PvNET API and turns its frame timestamps into system
 * time. Open holds the instance lock for the whole sequence: it refreshes the camera info, opens a
 * master handle, applies attributes in a fixed order and then records when the camera clock was
 * reset. The attribute helpers, RunCommand, GetInfo and Close all lock on the same instance, and
 * because Monitor locks are re-entrant, Open can call them while already holding the lock.
 * GetSystemTimeForFrame depends on the TimeStampFrequency and SystemTimeCameraClockStart values
 * that Open stores, so it gives meaningful results only after a successful Open.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using PvNET;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Time;
using TelnoRen.Video.Common;
using TelnoRen.Video.Prosilica.GigE.Error;

namespace TelnoRen.Video.Prosilica.GigE {
    public class GigECamera {
        /// <summary>
        /// The clocks for time stamps.
        /// http://www.alliedvisiontec.com/us/knowledge-base/area-scan-cameras/knowledge-base/software/ACTion1.6-AVT-GigE-PvAPI-time-stamp,-trigger-delay-and-line-pin-1.html
        /// Note: the GigE time "overflows" about once an hour,
        /// so you can't just simply use the camera time alone; must convert to system time.
        /// </summary>
		private readonly IPrecisionClock _systemClock;
        private readonly ISCLogger _logger;
        /// <summary>
        /// Byte count read from TotalBytesPerFrame early in Open, before the config file and pixel
        /// format are applied.
        /// </summary>
        public uint FrameSize;
        /// <summary>
        /// Set by Pv.CameraOpen in Open and passed to every later attribute and command call.
        /// </summary>
        public uint Handle;
        /// <summary>
        /// Only UniqueId is set by the constructor; GetInfo fills in the rest, including
        /// CameraName, which Name, ToString and MaxFps read.
        /// </summary>
        public tPvCameraInfoEx Info;
        public IPAddress IpAddress;
        public tPvIpSettings IpSettings;
        /// <summary>
        /// Set to true only near the end of Open. It goes back to false when Open fails or when
        /// Close succeeds.
        /// </summary>
        public volatile bool IsOpen;
        private volatile int _queueSize;
        private string _ip;
        private tImageFormat _pixelFormat;
        /// <summary>
        /// System-clock time taken as the instant the camera timestamp counter was last reset in
        /// Open; frame timestamps are added to it.
        /// </summary>
        public TimeSpan SystemTimeCameraClockStart;
        

        public GigECamera(uint uniqueCameraId, IPrecisionClock systemClock, ISCLogger logger) {
            _systemClock = systemClock;
            _logger = logger;
            // Only the id is stored here. GetInfo later writes into Info by reference and keeps
            // this id as the key.
            Info.UniqueId = uniqueCameraId;
        }
        public override string ToString() {
            return Info.CameraName + " (" + Info.UniqueId + ")";
        }

        public string IP {
            get { return _ip; }
            set {
                // The string is stored before parsing, and IPAddress.Parse throws on text that is
                // not an address.
                _ip = value;
                IpAddress = IPAddress.Parse(value);
            }
        }

        public tImageFormat PixelFormat {
            get {
                return _pixelFormat;
            }
            private set {
                _pixelFormat = value;
                // While the camera is closed the value is only cached. Once it is open, the
                // matching enum name is also written to the camera, and an ArgumentException is
                // thrown if the camera rejects it.
                if (IsOpen) {
                    string pixelFormatName = PixelFormatHelper.GetName(value);
                    if (Pv.AttrEnumSet(Handle, "PixelFormat", pixelFormatName) != tErr.Success) {
                        throw new ArgumentException(string.Format("GigECamera could not be set to this pixelformat: {0}", value));
                    }
                }
            }
        }

        public double GetCurrentFrameRate() {
            // A closed camera yields -1 instead of an error.
            if (!IsOpen) { return -1; }

            var frameRate = 0f;
            if(Pv.AttrFloat32Get(Handle, "StatFrameRate", ref frameRate) != tErr.Success) {
                throw new ArgumentException(string.Format("GigECamera failed to get StatFrameRate"));
            }
            return frameRate;
        }

        public string Name { get { return Info.CameraName; } }

        public int QueueSize {
            get { return _queueSize; }
            set { _queueSize = value; }
        }

        public void GetInfo() {
            lock (this) {
                // Both queries run even when the first one fails. The thrown error carries the
                // first failing result code.
                tErr result = Pv.CameraInfoEx(Info.UniqueId, ref Info, (uint) Marshal.SizeOf(typeof (tPvCameraInfoEx)));
                tErr resultIps = Pv.CameraIpSettingsGet(Info.UniqueId, ref IpSettings);
                if (result != tErr.Success || resultIps != tErr.Success) {
                    throw new VideoExceptionGigE("GigECamera.GetInfo failed", result != tErr.Success ? result : resultIps);
                }
            }
        }

        public void Open(tImageFormat pixelFormat) {
            lock (this) {
                var cameraOpened = false;
                try {
                    GetInfo();
                    // Master access is requested. The handle is valid only when the result is
                    // Success.
                    tErr result = Pv.CameraOpen(Info.UniqueId, tAccessFlags.Master, out Handle);
                    if (result != tErr.Success) {
                        throw new VideoExceptionGigE(result, "CameraOpen failed");
                    }
                    // Tells the catch block that a handle now exists and must be closed if a later
                    // step throws.
                    cameraOpened = true;

                    FrameSize = GetIntAttribute("TotalBytesPerFrame");
                    TimeStampFrequency = GetIntAttribute("TimeStampFrequency");

                    // This writes the format cached in the field, which is its default value on a
                    // first Open, as a string attribute. The requested format is applied after the
                    // config load.
                    SetStringAttribute("PixelFormat", PixelFormatHelper.GetName(PixelFormat));
                    
                    
                    // Width and Height are set before the config file loads, so values from that
                    // file can replace them on the camera; the cached fields are cleared after the
                    // load so they are read back from the camera.
                    Width = 640;
                    Height = 480;

                    SetEnumAttribute("ConfigFileIndex", "1");
                    RunCommand("ConfigFileLoad");
                    _width = null;
                    _height = null;

                    // The caller's format is applied after ConfigFileLoad so the saved settings do
                    // not overwrite it. IsOpen is still false at this point, so the setter only
                    // records the value; it is sent to the camera on the next line.
                    PixelFormat = pixelFormat;
                    SetEnumAttribute("PixelFormat", PixelFormatHelper.GetName(pixelFormat));

                    // Fixed packet size written before the frame rate and bandwidth settings.
                    SetUIntAttribute("PacketSize", 8228);
                    // MaxFps depends on Name, so this relies on GetInfo having filled
                    // Info.CameraName earlier in Open.
                    SetFloatAttribute("FrameRate", MaxFps);

                    // Read again here because the config file and pixel format may have changed
                    // the frame size since FrameSize was captured.
                    var bytesPerFrame = GetIntAttribute("TotalBytesPerFrame");
                    // The bandwidth is 10% above the exact need. For example, at 90 fps and 307200
                    // bytes per frame this gives 1.1 × 90 × 307200 = 30412800 bytes per second.
                    SetUIntAttribute("StreamBytesPerSecond", (uint)(1.1 * MaxFps * bytesPerFrame)); 
                    
                    
                    IsOpen = true;
                    /// We need time synchronization with our clock.
                    /// We basically calibrate the offset between the camera and system time.
                    Thread.CurrentThread.Priority = ThreadPriority.Highest;
                    // The results of these three resets are not checked. Only the fourth reset is
                    // timed and checked.
                    Pv.CommandRun(Handle, "TimeStampReset");
                    Pv.CommandRun(Handle, "TimeStampReset");
                    Pv.CommandRun(Handle, "TimeStampReset");
                    // The fourth reset is bracketed by two system-clock reads, so the moment of
                    // reset lies between them.
                    var systemTimePreReset = _systemClock.GetTimeSpan();
                    result = Pv.CommandRun(Handle, "TimeStampReset");
                    if (result != tErr.Success) {
                        throw new VideoExceptionGigE(result, string.Format("GigECamera.RunCommand: {0} failed", "TimeStampReset"));
                    }
                    var systemTimePostReset = _systemClock.GetTimeSpan();
                    Thread.CurrentThread.Priority = ThreadPriority.Normal;
                    // Takes the midpoint of the two readings. For example, readings of 10.000 s
                    // and 10.004 s give a clock start of 10.002 s.
                    SystemTimeCameraClockStart = TimeSpan.FromTicks((long)((systemTimePreReset + systemTimePostReset).Ticks*.5));

                } catch (Exception vex) {
                    // The handle is closed only if CameraOpen succeeded. Any exception is then
                    // wrapped, with the original as its inner exception.
                    if (cameraOpened) { Pv.CameraClose(Handle); }
                    IsOpen = false;
                    throw new VideoExceptionGigE("GigECamera: Failed to open camera " + this, vex);
                }
            }
        }


        public int MaxFps {
            get {
                var maxFPS = -1;
                // Chooses the rate from the model name reported by the camera. Each colour variant
                // (the C suffix) shares the rate of its base model.
                switch (Name) {
                    case "GC650":
                    case "GC650C":
                    case "GC655":
                    case "GC655C":
                        maxFPS = 90;
                        break;
                    case "GC660":
                    case "GC660C":
                        maxFPS = 119;
                        break;
                    case "GC750":
                    case "GC750C":
                        maxFPS = 60;
                        break;
                    case "GC780":
                    case "GC780C":
                        maxFPS = 64;
                        break;
                    case "GE680":
                    case "GE680C":
                        maxFPS = 200;
                        break;
                }
                // Unknown model names keep the -1 sentinel, and a warning is logged.
                if (maxFPS == -1) { Log.Warn("GigeCamera.MaxFps: unknown camera model! {0}", Name); }
                return maxFPS;
            }
        }

        private void EstimateCameraLatency(IPrecisionClock clock) {
            var ticksPerMSec = (decimal)GetIntAttribute("TimeStampFrequency");
            var sw = new Stopwatch();
            sw.Start();
            var clockStamp1 = new long[200];
            var clockStamp2 = new long[200];
            GetCameraTime();
            GetCameraTime();
            GetCameraTime();
            for (var i = 0; i < 200; i++) {
                sw.Restart();
                var tMS1 = sw.ElapsedTicks;
                RunCommand("TimeStampReset");
                var tMS2 = sw.ElapsedTicks;
                clockStamp1[i] = tMS1;
                clockStamp2[i] = tMS2;
            }

            var mssh = clockStamp1.Zip(clockStamp2, (t1, t2) => t2 - t1).ToList();
            sw.Stop();
        }

        private long GetCameraTime() {
            var valueLow = 0U;
            var valueHigh = 0U;
            var result = Pv.AttrUint32Get(Handle, "TimeStampValueLo", ref valueLow);
            if (result != tErr.Success) {
                throw new VideoExceptionGigE(result, string.Format("GigECamera.GetCameraTime failed"));
            }
            result = Pv.AttrUint32Get(Handle, "TimeStampValueHi", ref valueHigh);
            if (result != tErr.Success) {
                throw new VideoExceptionGigE(result, string.Format("GigECamera.GetCameraTime failed"));
            }
            // Joins the two 32-bit halves. For example, Hi = 2 and Lo = 5 give 2 × 4294967296 + 5
            // = 8589934597.
            var timestamp = ((long)valueHigh << 32) + valueLow;
            return timestamp;
        }

        public void RunCommand(string command) {
            lock (this) {
                // Runs a named command on the open handle. Any result other than Success becomes a
                // VideoExceptionGigE that names the command.
                var result = Pv.CommandRun(Handle, command);
                if (result != tErr.Success) {
                    throw new VideoExceptionGigE(result, string.Format("GigECamera.RunCommand: {0} failed", command));
                }
            }
            return;
        }

        /// <summary>
        /// Units of ticks per second.
        /// http://www.alliedvisiontec.com/us/knowledge-base/area-scan-cameras/knowledge-base/software/ACTion1.6-AVT-GigE-PvAPI-time-stamp,-trigger-delay-and-line-pin-1.html
        /// </summary>
        public uint TimeStampFrequency { get; set; }

        public void Close() {
            lock (this) {
                // IsOpen is cleared only when the close succeeds. A failed close throws and leaves
                // IsOpen unchanged.
                var result = Pv.CameraClose(Handle);
                if (result != tErr.Success) {
                    throw new VideoExceptionGigE(result, string.Format("GigECamera.Close: failed to close camera {0}", this));
                }
                IsOpen = false;
            }
        }

        /// <summary>
        /// Like the other setters, this throws on a non-Success result and logs outside the lock
        /// only after the write has succeeded.
        /// </summary>
        private void SetStringAttribute(string key, string value) {
            lock (this) {
                var result = Pv.AttrStringSet(Handle, key, value);
                if (result != tErr.Success)
                {
                    throw new VideoExceptionGigE(result, String.Format("GigECamera.SetStringAttribute: could not set {0} to {1}", key, value));
                }
            }
            Log.Video.Info("GigECamera.SetStringAttribute: Set {0} to {1}", key, value);
        }

        /// <summary>
        /// This is public, unlike the other setters, so callers can set enumerated attributes
        /// directly. The value is the enum entry's name as text.
        /// </summary>
        public void SetEnumAttribute(string key, string value) {
            lock (this) {
                var result = Pv.AttrEnumSet(Handle, key, value);
                if (result != tErr.Success) {
                    throw new VideoExceptionGigE(result, String.Format("GigECamera.SetEnumAttribute: could not set {0} to {1}", key, value));
                }
            }
            Log.Video.Info("GigECamera.SetEnumAttribute: Set {0} to {1}", key, value);
        }

        private void SetUIntAttribute(string key, uint value) {
            lock (this) {
                var result = Pv.AttrUint32Set(Handle, key, value);

                if (result != tErr.Success) {
                    throw new VideoExceptionGigE(result, String.Format("GigECamera.SetUIntAttribute: could not set {0} to {1}", key, value));
                }
            }
            Log.Video.Info("GigECamera.SetUIntAttribute: Set {0} to {1}", key, value);
        }

        private void SetFloatAttribute(string key, float value) {
            lock (this) {
                var result = Pv.AttrFloat32Set(Handle, key, value);

                if (result != tErr.Success) {
                    throw new VideoExceptionGigE(result, String.Format("GigECamera.AttrFloat32Set: could not set {0} to {1}", key, value));
                }
            }
            Log.Video.Info("GigECamera.AttrFloat32Set: Set {0} to {1}", key, value);
        }

        /// <summary>
        /// Reads an unsigned 32-bit attribute under the lock, throws on failure and logs the value
        /// that was read.
        /// </summary>
        private uint GetIntAttribute(string key) {
            var value = 0U;
            tErr result;
            lock (this) {
                result = Pv.AttrUint32Get(Handle, key, ref value);

                if (result != tErr.Success) {
                    throw new VideoExceptionGigE(result, String.Format("GigECamera.GetIntAttribute: could not get value of {0}", key));
                }
            }
            Log.Video.Info("GigECamera.GetIntAttribute: {0} is {1}", key, value);
            return value;
        }

        /// <summary>
        /// Cached height. Null means the camera is asked on every read. Open clears it after
        /// ConfigFileLoad.
        /// </summary>
        private uint? _height;
        public uint Height {
            get {
                // A read with no cached value queries the camera but does not store the result, so
                // the next read queries it again.
                if (!_height.HasValue) { return GetIntAttribute("Height"); }
                return _height.Value;
            }
            set {
                // A write is skipped only when the cache already holds the same value. The cache
                // is updated only after the camera accepts the new value.
                if (_height.HasValue && _height.Value == value) {
                    return;
                }
                SetUIntAttribute("Height", value);
                _height = value;
            }
        }

        
        /// <summary>
        /// Cached width. It follows the same rules as the height cache: null means the camera is
        /// read each time, and a set writes to the camera before caching.
        /// </summary>
        private uint? _width;
        public uint Width {
            get {
                if(!_width.HasValue) { return GetIntAttribute("Width"); }
                return _width.Value;
            }
            set {
                if (_width.HasValue && _width.Value == value) {
                    return;
                }
                SetUIntAttribute("Width", value);
                _width = value;
            }
        }

        public TimeSpan GetSystemTimeForFrame(tFrame frame) {
            // Rebuilds the frame's 64-bit tick count from its high and low halves, in the same way
            // GetCameraTime does.
            var stamp = ((long)frame.TimestampHi << 32) + frame.TimestampLo;
            // add to this the base time when the clock started.
            var seconds = (double)stamp / TimeStampFrequency;
            var timeFromClockStart = TimeSpan.FromSeconds(seconds);
            // The result is only as accurate as the midpoint taken at the last reset in Open.
            var systemTime = SystemTimeCameraClockStart + timeFromClockStart;
            return systemTime;
        }
    }
}
