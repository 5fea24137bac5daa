/*
 * Streams frames from one uEye camera into a frame collector, driven by window messages that the
 * SDK posts to the owner's window. StartAquisition registers a filter for those messages, hands
 * each preallocated collector buffer to the SDK as image memory and starts live capture. Each
 * frame message then looks up the filled buffer, locks it, passes it to the collector and unlocks
 * it. StopAquisition undoes those steps one at a time, each guarded so that a failure does not
 * skip the rest. Device removal and reconnection are handled on the owner's thread, which closes
 * and later restarts the stream, and Open and Start report failures through the owner instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Video.Common;
using TelnoRen.Video.IDS;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.PointGrey.Error;
using TelnoRen.Video.IDS.Error;
using System.Threading;
using TelnoRen.Utilities;
using TelnoRen.Video.IDS.Interop;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Time;
using TelnoRen.Utilities.Interop.Win32;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using MelraLin.Utils;
using MelraLin.Utils.Types.Extensions;
using IVideoErrorOwner = TelnoRen.Video.Common.IVideoErrorOwner;
using ThreadSafeWrapper = TelnoRen.Utilities.Threads.ThreadSafeWrapper;

namespace TelnoRen.Video.IDS
{
    public class UEyeVideoStreamer : IVideoSourceStreamer                                            
    {
        #region private members

        /// <summary>
        /// Window message id that the SDK posts to the owner's window; HandleEvent ignores every
        /// other message.
        /// </summary>
        private const uint UEyeWindowMessage = 1280;
        private const int WaitForCompletion = 1;

        /// <summary>
        /// Event codes carried in the wparam of that message and dispatched in HandleEvent. Only
        /// the codes listed in _eventList are enabled with the SDK.
        /// </summary>
        private const uint MessageFrame = 0;
        private const uint MessageSequence = 1;
        private const uint MessageTrigger = 2;
        private const uint MessageCaptureStatus = 3;
        private const uint MessageDeviceReconnected = 4;
        private const uint MessageFreeze = 6;
        private const uint MessageAutoWhiteBalanceFinished = 9;
        private const uint MessageAutoBrightnessFinished = 10;
        private const uint MessageDeviceRemoved = 4096;
        private const uint MessageDeviceRemoval = 4097;
        private const uint MessageNewDevice = 4098;

        private readonly ISCLogger _logger;
        private readonly IVideoErrorOwner _owner;
        private readonly VideoSourceUEye _videosource;
        private readonly IVideoFrameCollectorLockable _videoFrameCollector;

        /// <summary>
        /// Every buffer currently registered with the SDK, keyed by sample, with its pointer and
        /// the memory id returned by is_SetAllocatedImageMem. HandleNewFrame finds the filled
        /// buffer here by pointer, and StopAquisition frees each entry and then clears the
        /// dictionary.
        /// </summary>
        private readonly Dictionary<MediaSample, Tuple<IntPtr, int>> _enqueuedMediaSamples =
            new Dictionary<MediaSample, Tuple<IntPtr, int>>();

        private IPrecisionClock _systemClock;
        /// <summary>
        /// True when the constructor built the clock itself, in which case Destroy disposes it; a
        /// clock supplied by the caller is left alone.
        /// </summary>
        private readonly bool _createdClockOurselves;
        private readonly object _syncRoot = new object();
        private volatile bool _disposing;
        /// <summary>
        /// Set when the device vanishes while started, so that the next connect message for the
        /// same serial restarts streaming.
        /// </summary>
        private bool _cameraLostWhenRunning;



        /// <summary>
        /// Events enabled on start and disabled on stop. The trigger and auto-adjust completion
        /// codes are not in this list, so they are never enabled here.
        /// </summary>
        private readonly List<uint> _eventList = new List<uint>()
        {
            MessageNewDevice, //camera connected
            MessageDeviceRemoval,
            MessageDeviceRemoved, //camera disconnected
            MessageDeviceReconnected, //camera reconnected
            MessageFrame, //frame ready
            MessageFreeze,
            MessageSequence,
            MessageCaptureStatus
        };



        #endregion

        #region Events

        /// <summary>
        /// Guards Create so that SDK initialization is checked once; Destroy returns early while
        /// this is false.
        /// </summary>
        private bool _created;
        /// <summary>
        /// Set at the start of StopAquisition so that frame messages still queued on the window
        /// during teardown are dropped instead of touching buffers that are being freed.
        /// </summary>
        private volatile bool _stoppingAquisition;

        /// <summary>
        /// Both events start with a no-op handler, so raising them without subscribers does not
        /// throw.
        /// </summary>
        public event Action<VideoSource> DeviceLost = a => { };
        public event Action<VideoSource> DeviceFoundAgain = a => { };
      

        #endregion


        /// <summary>The owner's window hands messages over as Message; this passes them on to HandleEvent.</summary>
        private readonly Action<System.Windows.Forms.Message> _windowMessageCallback;

        #region Constructors

        public UEyeVideoStreamer(ISCLogger logger, IVideoErrorOwner owner, VideoSourceUEye videosource, IPrecisionClock systemClock, IVideoFrameCollectorLockable videoFrameCollector)
        {
            _logger = logger;
            _owner = owner;
            // Stored once, so StopAquisition removes the same delegate instance that
            // StartAquisition added.
            _windowMessageCallback = m => HandleEvent(m.HWnd, m.Msg, m.WParam, m.LParam, 0, 0, 0);
            _videosource = videosource;            
            _videoFrameCollector = videoFrameCollector;
            // The collector has to be in its copying mode before any buffer is preallocated from it.
            _videoFrameCollector.Mode = VideoFrameCollectorModeEnum.CopyBufferDeepCopyToRingBuffer;
            // A null clock makes the streamer build and own a system clock for frame timestamps.
            if (systemClock == null)
            {
                _systemClock = new PrecisionClockSystemClock();
                this._createdClockOurselves = true;
            }
            else
            {
                _systemClock = systemClock;
                this._createdClockOurselves = false;
            }
            FramesToEnqueue = 10;            
            Camera = new UEyeCamera(_videosource, _systemClock, _logger);
            Create();
        }

        /// <summary>
        /// Works under _syncRoot and can be called repeatedly: the first successful call marks the
        /// streamer as created. If SDK initialization fails, it throws and _created stays false, so
        /// a later Open or Start tries again.
        /// </summary>
        private void Create()
        {
            lock (_syncRoot)
            {
                if (_created)
                {
                    return;
                }

                 if (!UEyeInitialize.Initialize())
                     throw new Exception("can not use UEyeVideoStreamer without uEye being initialized");
                 
                _created = true;
            }
        }

        #endregion

        #region Event Handling


        /// <summary>
        /// Accepts only the uEye message whose lparam equals this camera's handle, so messages for
        /// any other handle are ignored. The return value is always null.
        /// </summary>
        private IntPtr? HandleEvent(IntPtr hwnd, int message, IntPtr wparam, IntPtr lparam, int time, int pt_x, int pt_y)
        {
            if (message != (int)UEyeWindowMessage)
                return null;
            
            if ((lparam.ToInt32()) == ((int)Camera.Handle))
                HandleEvent(wparam.ToInt32());

            return null;
        }

        /// <summary>
        /// Only the frame, capture status, removal, reconnect and new-device codes act. Other known
        /// codes do nothing, and unknown codes are logged at debug level.
        /// </summary>
        private void HandleEvent(int ev)
        {
            switch ((uint)ev)
            {
                case MessageFrame:
                    HandleNewFrame();
                    break;

                case MessageCaptureStatus:
                    HandleCaptureStatus();
                    break;

                case MessageDeviceRemoved:
                    HandleCameraDisconnected(Camera.VideoSource);
                    break;

                case MessageDeviceReconnected:
                    HandleCameraConnected(Camera.VideoSource);
                    break;

                case MessageNewDevice:
                    HandleCameraConnected(Camera.VideoSource);
                    break;

                case MessageDeviceRemoval:
                    break;

                case MessageFreeze:
                    break;

                case MessageSequence:
                    break;

                case MessageTrigger:
                    break;

                case MessageAutoWhiteBalanceFinished:
                    break;

                case MessageAutoBrightnessFinished:
                    break;

                default:
                    _logger.Debug("HandleEvent: " + ev);
                    break;
            }
        }

        /// <summary>
        /// A capture status message counts as one dropped frame unless it arrives within the
        /// 50.ms() window after a camera setting change. For example, a status 30 ms after a change
        /// is skipped, while one at 80 ms is counted.
        /// </summary>
        private void HandleCaptureStatus()
        {
           
            if ((DateTime.Now - Camera.LastTimeSettingChanged) <= 50.ms(  ))
                return;

            _videoFrameCollector.FramesDropped(1);

               
        }

        private void HandleNewFrame()
        {
            // Frames that arrive after StopAquisition has begun are ignored.
            if (_stoppingAquisition)
                return;

            int r;

            try
            {
                // The timestamp is taken before any SDK call, so it reflects when the message was
                // handled rather than how long the lookup took.
                var snapTime = _systemClock.GetTimeSpan();

                var id = 0;
                IntPtr lastMemory = default(IntPtr);
                IntPtr ppcMemLast = default(IntPtr);

                // ppcMemLast receives the address of the last filled buffer, which is matched
                // against the registered samples below.
                r = uEye.is_GetActSeqBuf(Camera.Handle, ref id, ref lastMemory, ref ppcMemLast);
                UEyeError.ThrowExceptionForError(Camera, r);
                
                // First throws if the pointer matches no registered sample; that lands in the
                // outer catch, and the frame is only logged.
                var mediaSample = _enqueuedMediaSamples
                   .Where(enqueuedMediaSample => enqueuedMediaSample.Key.BufferPtr == ppcMemLast).First();
                
                var buffer = mediaSample.Key;
                // Item2 is the SDK memory id stored at registration, which the lock, image info
                // and unlock calls need.
                var backupId = mediaSample.Value.Item2;

                try
                {
                    // The buffer stays locked while the collector receives it. The finally block
                    // unlocks it even if the collector throws.
                    r = uEye.is_LockSeqBuf(Camera.Handle, backupId, buffer.BufferPtr);
                    UEyeError.ThrowExceptionForError(Camera, r);

                    var imageInfo = new uEye.UEYEIMAGEINFO();
                    r = uEye.is_GetImageInfo(Camera.Handle, backupId, ref imageInfo,
                        Marshal.SizeOf(typeof(uEye.UEYEIMAGEINFO)));
                    UEyeError.ThrowExceptionForError(Camera, r);

                    // Width and height come from this frame's image info rather than from the
                    // current camera settings.
                    buffer.MediaType = new MediaType(Camera.GetPixelFormat(), Camera.GetPixelFormatFlipped(),
                        (int) imageInfo.dwImageWidth, (int) imageInfo.dwImageHeight, 1, 1);
                    buffer.MediaTimeStart = snapTime;
                    buffer.ProcessingTransforms = _videosource.ImageSettingsTransforms;
                 
                    _videoFrameCollector.FrameReceived(buffer);
                }
                finally
                {
                    r = uEye.is_UnlockSeqBuf(Camera.Handle, backupId, buffer.BufferPtr);
                    UEyeError.ThrowExceptionForError(Camera, r);

                }
            }
            catch (Exception ex)
            {
                // A failure drops only this frame, and the handler does not throw back into the
                // message loop.
                Log.Video.Warn("UEyeVideoStreamer.HandleNewFrame failed: " + ex);
            }
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Runs only if the streamer was created: Close stops and exits the camera, and then a
        /// clock built by this instance is disposed.
        /// </summary>
        private void Destroy()
        {
           
            lock (this._syncRoot)
            {
                if (!this._created)
                {
                    return;
                }
               
                this.Close();

                if (_createdClockOurselves)
                {
                    DisposeUtils.Dispose(ref  _systemClock);
                }
            }
        }

        #endregion

        #region camera event handling
        /// <summary>
        /// Runs on the owner's thread and reposts itself if called from elsewhere. Streaming
        /// resumes only when the serial matches this camera and the camera was lost while running.
        /// The flag is cleared first, so a second connect message does not start it again, and
        /// Start is posted so that it runs after this handler returns.
        /// </summary>
        private void HandleCameraConnected(VideoSource videoSource)
        {
            if (_owner.InvokeRequired)
            {
                _owner.BeginInvoke(new Action<VideoSource>(HandleCameraConnected), new object[] { videoSource });
                return;
            }

            if ((videoSource.Identifier == Camera.Info.SerNo) && (_cameraLostWhenRunning))
            {
                _cameraLostWhenRunning = false;
                _owner.BeginInvoke(new Action(Start), null);
                DeviceFoundAgain(videoSource);
            }
        } // HandleCameraConnect

        /// <summary>
        /// Only a loss while started is tracked, so a removal while idle never leads to an
        /// automatic restart. Close is posted to the owner's thread, and DeviceLost is raised right
        /// away, before Close has run.
        /// </summary>
        private void HandleCameraDisconnected(VideoSource videoSource)
        {
            if (_owner.InvokeRequired)
            {
                _owner.BeginInvoke(new Action<VideoSource>(HandleCameraDisconnected), new object[] { videoSource });
                return;
            }

            if ((videoSource.Identifier == Camera.Info.SerNo) && (IsStarted))
            {
                _cameraLostWhenRunning = true;

                _owner.BeginInvoke(new Action(Close), null);
                
                DeviceLost(videoSource);
            }
        }

        #endregion

        #region IVideoSourceStreamer Members

        int FramesToEnqueue { get; set; }

        public double MaxFrameRate
        {
            get { return Camera.GetCurrentSettingsMaxFps(); }
        }

        /// <summary>
        /// Returns 0 when the stream is not started or when the camera query throws.
        /// </summary>
        public double CurrentFrameRate
        {
            get
            {
                if (!IsStarted)
                {
                    return 0.0;
                }

                try
                {
                    return Camera.GetCurrentFrameRate();                
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "UEyeVideoStreamer.get_FramesPerSecond failed: ");
                }
                
                return 0.0;
            }
        }

        public UEyeCamera Camera { get; private set; }
        public TimeSpan MediaSamplesTimeOffset => TimeSpan.Zero;
        public TimeBaseEnum MediaSamplesTimeType => TimeBaseEnum.SystemClock;

        public bool IsOpen => Camera.IsOpen();
        public bool IsStarted { get; private set; }
        public long QueueSize => _enqueuedMediaSamples.Count;

        /// <summary>
        /// Dispose, Destroy and Close all take _syncRoot. Monitor locks are reentrant, so these
        /// nested locks on the same thread do not deadlock.
        /// </summary>
        public void Dispose()
        {
            lock (_syncRoot)
            {
                _disposing = true;
                Destroy();
            }
        }

        /// <summary>
        /// Checks SDK initialization and opens the camera if needed, without starting capture.
        /// Errors are not thrown: they are logged, Stop tears down any partial state, and the owner
        /// receives a VideoError.
        /// </summary>
        [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Synchronized)]
        public void Open()
        {
            lock (_syncRoot)
            {
               
                try
                {                   
                    Create();
                        
                    _logger.Info("UEyeVideoStreamer.Open");

                    if (Camera == null)
                        throw new Exception("No camera configured");

                    if (Camera.IsOpen() != true)
                        OpenCamera();
                    
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "UEyeVideoStreamer.Open(): ");

                    Stop();

                    _owner.FireError(new VideoError(ex));
                }
            }

        }

        /// <summary>
        /// Opens the camera if needed and starts acquisition; calling it while already started
        /// changes nothing, because StartAquisition returns early.
        /// </summary>
        [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.Synchronized)]
        public void Start()
        {
            lock (_syncRoot)
            {
                try
                {
                    Create();

                    if (!Camera.IsOpen())
                        OpenCamera();
                
                   try
                   {
                       StartAquisition();
                   }
                   catch (Exception)
                   {
                       
                       // A partial start leaves resources held; mark it started so teardown runs.
                       IsStarted = true;
                       StopAquisition();
                       throw;
                   }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "UEyeVideoStreamer.Start()");

                    // After a failed StartAquisition, the inner StopAquisition has normally
                    // cleared IsStarted already, so this Stop's own StopAquisition returns at
                    // once.
                    Stop();

                    _owner.FireError(new VideoError(ex));
                }
            }
        }

        /// <summary>
        /// IsStarted is set only after every step below succeeds. Any earlier throw leaves it
        /// false, which is why Start's catch sets it before calling StopAquisition.
        /// </summary>
        private void StartAquisition()
        {
            int r;

            lock (_syncRoot)
            {
                if (IsStarted)
                {
                    return;
                }

                try
                {
                    
                    _stoppingAquisition = false;

                    // The filter is registered before the messages are enabled, so the first
                    // messages from the SDK have a handler waiting.
                    _owner.AddWindowMessageFilterCallback((int)UEyeWindowMessage, _windowMessageCallback);

                    foreach (var ueveEvent in _eventList )
                        uEye.is_EnableMessage(Camera.Handle, (int)ueveEvent, _owner.WindowHandle);

                    // Each buffer is Camera.FrameSize bytes and stays locked in the collector
                    // until StopAquisition calls Unlock.
                    var buffers = _videoFrameCollector.LockAndPreallocateRingBuffer((uint)Camera.FrameSize);

                   

                    // A buffer that fails to register is logged and a Stop is posted, but the loop
                    // carries on with the remaining buffers.
                    foreach (var buffer in buffers)
                        EnqueueBuffer(buffer);

                    // The image queue is set up only after the buffers are in the sequence, and
                    // capture starts last.
                    r = uEye.is_InitImageQueue(Camera.Handle, 0);
                    UEyeError.ThrowExceptionForError(Camera, r );
                        
                    r = uEye.is_SetExternalTrigger(Camera.Handle, 0);
                    UEyeError.ThrowExceptionForError(Camera, r);

                    r = uEye.is_CaptureVideo(Camera.Handle, WaitForCompletion);                                        
                    UEyeError.ThrowExceptionForError(Camera, r);

                    _videoFrameCollector.Start();

                    IsStarted = true;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "UEyeVideoStreamer.StartAquisition(): ");
                  
                    throw;
                }             
            }
        }

        /// <summary>
        /// Runs the teardown in this order: collector stop, live video stop, freeing each
        /// registered buffer, collector unlock, image queue exit, sequence clear, message disable
        /// and filter removal. Each step has its own catch, so one failing call still lets the
        /// later steps release their resources; IsStarted is cleared at the end.
        /// </summary>
        private void StopAquisition()
        {
            lock (_syncRoot)
            {
                if (!this.IsStarted)
                {
                    return;
                }

                try
                {
                    int r;
                    _stoppingAquisition = true;
                    try
                    {
                        _videoFrameCollector.Stop();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "UEyeVideoStreamer.StopAquisition():");
                    }

                    try
                    {
                       
                        // Waits for capture to halt before the buffers below are freed.
                        r = uEye.is_StopLiveVideo(Camera.Handle, WaitForCompletion);
                        UEyeError.ThrowExceptionForError(Camera, r);

                    } catch (Exception ex)
                    {
                        _logger.Error(ex, "UEyeVideoStreamer.StopAquisition()");                       
                    }

                    try
                    {
                        //unlock all those frames and remove
                        lock (_enqueuedMediaSamples)
                        {
                            try
                            {
                                foreach (var buffer in _enqueuedMediaSamples)
                                    DequeueBuffer(buffer.Key, buffer.Value.Item2);

                                _enqueuedMediaSamples.Clear();
                               
                            } catch (Exception ex)
                            {
                               _logger.Error(ex, "UEyeVideoStreamer.StopAquisition(): ");
                            }
                          

                        }

                        // Releases the ring buffer locked by LockAndPreallocateRingBuffer in
                        // StartAquisition.
                        _videoFrameCollector.Unlock();
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "UEyeVideoStreamer.StopAquisition(): ");
                    }

                    try
                    {
                        r = uEye.is_ExitImageQueue(Camera.Handle);
                        UEyeError.ThrowExceptionForError(Camera, r);
                    }
                    catch (Exception ex)
                    {
                        Log.Video.Error(ex, "UEyeVideoStreamer.StopAquisition(): ");
                    }

                    try
                    {
                        r = uEye.is_ClearSequence(Camera.Handle);
                        UEyeError.ThrowExceptionForError(Camera, r);
                    }
                    catch (Exception ex)
                    {
                        Log.Video.Error(ex, "UEyeVideoStreamer.StopAquisition(): ");
                    }

                    
                    try
                    {                        
                        foreach (var ueveEvent in _eventList)
                        {
                            try
                            {
                                // A zero window handle disables each message. Each event has its
                                // own catch, so the remaining events are still disabled.
                                r = uEye.is_EnableMessage(Camera.Handle, (int)ueveEvent, IntPtr.Zero);
                                UEyeError.ThrowExceptionForError(Camera, r);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, "UEyeVideoStreamer.StopAquisition(): ");
                            }
                        }
                      
                        _owner.RemoveWindowMessageFilterCallback((int)UEyeWindowMessage, _windowMessageCallback);
                    } catch (Exception ex)
                    {
                        _logger.Error(ex, "UEyeVideoStreamer.StopAquisition(): ");
                    }
     
                    IsStarted = false;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "UEyeVideoStreamer.StopAquisition: Failed: ");
                    throw;
                }
            }
        }

        /// <summary>
        /// Holds both _syncRoot and the camera object. Stopping acquisition leaves the camera open,
        /// and errors from it are logged rather than thrown.
        /// </summary>
        [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.None)]
        public void Stop()
        {
            lock (_syncRoot)
            {
                lock (Camera)
                {
                    try
                    {
                        StopAquisition();
                    }
                    catch (Exception ex)
                    {
                        _logger.ErrorFormat("UEyeVideoStreamer.Stop(): failed to close camera {0}:\n{1}", Camera, ex);
                    }

                    try
                    {
                        // Afterwards the calling thread's COM apartment is queried and COM is
                        // initialized on it as multithreaded; a failure here is logged and
                        // reported to the owner.
                        Ole32.AptType type = default(Ole32.AptType);
                        Ole32.AptTypeQualifier qualifier = default(Ole32.AptTypeQualifier);
                        Ole32.CoGetApartmentType(ref type, ref qualifier);
                        Ole32.CoInitializeEx(IntPtr.Zero, Ole32.CoInit.Multithreaded);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "UEyeVideoStreamer.Stop(): ");
                        _owner.FireError(new VideoError(ex));
                    }

                }
            }
        }

        /// <summary>
        /// Stops acquisition and then exits the camera; an ExitCamera failure is only logged.
        /// Destroy calls this, and HandleCameraDisconnected posts it.
        /// </summary>
        [ThreadSafeWrapper.Synchronization(ThreadSafeWrapper.SynchronizationType.None)]
        public void Close()
        {
            lock (_syncRoot)
            {
                lock (Camera)
                {
                    Stop();

                    try
                    {
                        try
                        {
                            Camera.ExitCamera();
                        }
                        catch (Exception ex)
                        {
                            _logger.ErrorFormat("UEyeVideoStreamer.Close: failed to exit camera {0}:\n{1}", Camera, ex);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "UEyeVideoStreamer.Stop(): ");
                        _owner.FireError(new VideoError(ex));
                    }
                }
            }
        }

        #endregion

        #region VideoSource Methods
        
        /// <summary>
        /// Registers a collector buffer with the SDK as image memory sized from the camera's
        /// current width, height and bit depth, and receives an id for it. The entry is recorded
        /// before is_AddToSequence, so a buffer that fails to join the sequence is still freed by
        /// StopAquisition. Failures are logged and a Stop is posted to the owner's thread instead
        /// of throwing.
        /// </summary>
        private unsafe void EnqueueBuffer(MediaSample buffer)
        {
            try
            {
                int id = 0;
                var r = uEye.is_SetAllocatedImageMem(
                    Camera.Handle,
                    Camera.GetImageWidth(),
                    Camera.GetImageHeight(),
                    Camera.GetBitsPixel(),
                    (sbyte*) (IntPtr) buffer.BufferPtr,
                    &id);

                UEyeError.ThrowExceptionForError(Camera, r);


                lock (_enqueuedMediaSamples)
                {
                    _enqueuedMediaSamples.Add(buffer, new Tuple<IntPtr, int>(buffer.BufferPtr, id));
                }

                r = uEye.is_AddToSequence(Camera.Handle, buffer.BufferPtr, id);
                UEyeError.ThrowExceptionForError(Camera, r);                

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "UEyeVideoStreamer.EnqueueBuffer(): ");
                _owner.BeginInvoke(new Action(Stop), null);
            }
        }

        /// <summary>
        /// Failures are logged and a Stop is posted instead of throwing, so StopAquisition's loop
        /// continues past a bad entry.
        /// </summary>
        private void DequeueBuffer(MediaSample buffer, int id)
        {

            try
            {
                var r = uEye.is_FreeImageMem(Camera.Handle, buffer.BufferPtr, id);

                UEyeError.ThrowExceptionForError(Camera, r);

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "UEyeVideoStreamer.DequeueBuffer(): ");
                _owner.BeginInvoke(new Action(Stop), null);
            }
        }

        /// <summary>
        /// Tries up to three times: retry values 0, 1 and 2 pass the test, and 3 ends the loop.
        /// Each failure is logged and followed by a 500 ms pause, including the third, and then a
        /// DeviceLost exception is thrown.
        /// </summary>
        private void OpenCamera()
        {
            var success = false;
            var retry = 0;

            while ((!success) && (retry++ < 3))
            {
                try
                {
                    this.Camera.OpenCamera();
                    _logger.InfoFormat("UEyeVideoStreamer.OpenCamera(): Camera {0} is open", this.Camera);
                    success = true;
                }
                catch (Exception ex)
                {
                    _logger.WarnFormat("UEyeVideoStreamer.OpenCamera(): Failed to open camera {0}:\n{1}", this.Camera, ex);
                    System.Threading.Thread.Sleep(500.ms());
                }
            }

            if (!success)
            {
                throw new VideoExceptionUEye(MelraLin.Video.Core.VideoErrorEnum.DeviceLost, null);
            }
        }

        #endregion
    }
}
