/*
 * Runs a camera acquisition loop on a dedicated highest-priority thread and hands each new frame
 * to a callback. The constructor configures the acquisition handle, looks up the optional counters
 * the open scope exposes (buffer underruns, camera timestamp, incomplete buffer, volatile mode),
 * starts the asynchronous grab and then starts the worker. The worker and Dispose share _acqMutex.
 * Each loop iteration holds it for the grab, the bookkeeping and the callback, so Dispose can only
 * set the stop flag and abort the grab between iterations, and it joins the thread after releasing
 * the lock. A frame whose Halcon time equals the previous frame's is counted as dropped and
 * disposed.
 */
using System.Threading;
using HalconDotNet;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Extensions;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Halcon;

/// <summary>
///     Camera acquisition on a worker thread using Halcon's asynchronous grab.
///     Drops frames with duplicate Halcon timestamps
/// </summary>
public sealed class GrabScope : IDisposable
{
    /// <summary>
    /// Invoked on the worker thread with _acqMutex held, so Dispose waits until it returns, and a
    /// slow callback delays the next grab.
    /// </summary>
    private readonly Action<Image> _callback;
    private readonly HOpenScopeBase _hOpenScope;
    private readonly Thread _workerThread;
    /// <summary>
    /// Read by the worker's loop condition outside the lock, hence volatile; Dispose sets it to
    /// stop the worker.
    /// </summary>
    private volatile bool _stopThread;
    private readonly HSettingNumeric<long>? _settingBuffersUnderrun;
    /// <summary>
    /// True when the camera rejects start_async_after_grab_async; the worker then restarts the
    /// asynchronous grab itself after each frame.
    /// </summary>
    private readonly bool _manualStartAfterGrab;
    /// <summary>
    /// Underrun counter read at construction; later readings are taken relative to it, so
    /// FramesDropped starts at zero for this scope.
    /// </summary>
    private readonly uint _settingBuffersUnderrunStartValue;
    private readonly HSettingNumeric<long>? _settingFrameTimestamp;
    private readonly HSetting<long>? _settingIsBufferIncomplete;
    private readonly HSetting<string>? _settingVolatile;
    private readonly object _acqMutex = new();
    /// <summary>
    /// Halcon time of the last delivered frame, used to detect duplicates; MinValue means no frame
    /// yet.
    /// </summary>
    private DateTime _prevTime = DateTime.MinValue;
    private bool _isDisposed;

    /// <summary>
    /// Holds _acqMutex for the whole setup, so the worker started at the end cannot begin its first
    /// iteration until the constructor returns. Any exception is logged and the scope disposes
    /// itself instead of throwing to the caller.
    /// </summary>
    internal GrabScope(HOpenScopeBase hOpenScope, Action<Image> callback)
    {
        _hOpenScope = hOpenScope;
        _callback = callback;
        //Mutex locks
        lock (_acqMutex)
        {
            try
            {
                //Enable auto start grab after frame retrieval
                try
                {
                    _hOpenScope.AcqHandle.SetParam("start_async_after_grab_async", "enable");
                }
                catch (Exception) // Not supported by all cameras
                {
                    _manualStartAfterGrab = true;
                }

                //Look up settings
                if (_hOpenScope is IHalconReportBufferUnderrun reportBufferUnderrun)
                {
                    _settingBuffersUnderrun = reportBufferUnderrun.TotalBufferUnderrun;
                    // Example: the counter reads 10 here; a later reading of 13 then yields
                    // FramesDropped 3.
                    if (_settingBuffersUnderrun != null) _settingBuffersUnderrunStartValue = (uint)_settingBuffersUnderrun.PollValue();
                }

                if (_hOpenScope is IHalconFrameTimestamping frameTimestamping)
                    _settingFrameTimestamp = frameTimestamping.FrameTimeStamp;

                if (_hOpenScope is IHalconBufferIncomplete halconImageIncomplete)
                    _settingIsBufferIncomplete = halconImageIncomplete.IsBufferIncomplete;

                if (_hOpenScope is IHalconVolatile halconVolatiler)
                    _settingVolatile = halconVolatiler.Volatile;

                //Setting try
                if (_settingVolatile != null)
                    try
                    {
                        // A failure is only logged, and acquisition goes on without volatile mode.
                        _settingVolatile.SetValue("enable");
                    }
                    catch (Exception)
                    {
                        Log.Video.Warn("Could not enable volatile");
                    }

                //Set for Worker Thread
                HOperatorSet.GrabImageStart(_hOpenScope.AcqHandle, -1);

                // Started last, after the first GrabImageStart, so the worker's first
                // GrabImageAsync has a running grab to collect.
                _workerThread = new Thread(DoWork)
                {
                    Priority = ThreadPriority.Highest
                };
                _workerThread.Start();
            }
            catch (Exception e)
            {
                Log.Video.Warn(e);
                try
                {
                    Dispose(true);
                }
                catch (Exception ex)
                {
                    Log.Video.Error(ex, "Failed to Dispose after ctor exception");
                }
            }
        }
    }

    /// <summary>
    ///     Number of frames dropped, i.e. how many times we have that our callback wasn't called
    /// </summary>
    public uint FramesDropped { get; private set; }

    /// <summary>
    ///     Total frames received (successful callbacks)
    /// </summary>
    public uint FramesReceived { get; private set; }

    /// <summary>
    /// Only single-byte pixels are accepted, so the size in bytes equals the pixel count; for
    /// example 640 × 480 gives 307200. Any other type throws, which ends the worker loop.
    /// </summary>
    private int CalcSize(HTuple type, HTuple height, HTuple width)
    {
        if ((string)type != "byte")
            throw new ArgumentException("Unsupported image pointer type").AddData(type, type.ToString());
        return (int)height * (int)width;
    }

    /// <summary>
    /// Loops until _stopThread is set or any call throws; an exception is logged and ends the
    /// thread, and the grab is aborted either way. Each iteration takes the lock, waits for one
    /// frame, reads its pointer and metadata, polls the optional counters, then either drops the
    /// frame as a duplicate or passes it to the callback.
    /// </summary>
    private void DoWork()
    {
        try
        {
            while (!_stopThread)
                lock (_acqMutex)
                {
                    // Passed to GrabImageAsync as its maximum delay in milliseconds, here 500.
                    var waitDuration = 500.ms(); //Timeout for "wait for frame" method

                    HOperatorSet.GrabImageAsync(out var grabbedImage, _hOpenScope.AcqHandle, waitDuration.TotalMilliseconds);
                    // Dispose sets the flag under the same lock, so if the flag was set around
                    // this grab, the frame is discarded without a callback.
                    if (_stopThread)
                    {
                        grabbedImage.Dispose();
                        return;
                    }

                    HOperatorSet.GetImagePointer1(grabbedImage, out var imagePtr, out var type, out var width, out var height
                    );

                    //Size of buffers
                    var imageSize = CalcSize(type, height, width); //Take width * height of image into account

                    var timeStamp = grabbedImage.GetTime();

                    //Callbacks: Frames dropped
                    uint? newFramesDropped = null;
                    if (_settingBuffersUnderrun != null)
                    {
                        // Relative count since construction. Example: start value 10, reading 13
                        // and FramesDropped 1 give buffUndr 3, newFramesDropped 2 and then
                        // FramesDropped 3. When buffUndr is not above FramesDropped,
                        // newFramesDropped stays null.
                        var buffUndr = (uint)_settingBuffersUnderrun.PollValue() - _settingBuffersUnderrunStartValue;
                        if (buffUndr > FramesDropped)
                            newFramesDropped = buffUndr - FramesDropped;
                        FramesDropped = buffUndr; //Copy
                    }


                    bool? incomplete = null;
                    if (_settingIsBufferIncomplete != null)
                        incomplete = _settingIsBufferIncomplete.PollValue() == 1;

                    //Camera semantic timestamp
                    long? camTimestamp = null;
                    if (_settingFrameTimestamp != null)
                        camTimestamp = _settingFrameTimestamp.PollValue();


                    //Frame is duplicate?
                    if (timeStamp == _prevTime)
                    {
                        Log.Video.Warn($"Received frame with duplicate time, dropping it: {timeStamp}");
                        FramesDropped++;
                        // Only duplicates are disposed here; a delivered image goes to the
                        // callback together with its buffer pointer.
                        grabbedImage.Dispose();
                    }
                    else
                    {
                        //Guard
                        _prevTime = timeStamp;

                        //Callbacks: Frames total
                        FramesReceived++;

                        //Callback
                        _callback(new Image
                        {
                            NewFramesDropped = newFramesDropped,
                            HalconImage = grabbedImage,
                            BufPtr = imagePtr,
                            BufSize = imageSize,
                            Size = new Size(width, height),
                            IsIncomplete = incomplete,
                            HalconImageTime = timeStamp,
                            FrameTimestamp = camTimestamp
                        });
                    }

                    // Without the camera-side auto restart, the next asynchronous grab has to be
                    // started before the lock is released.
                    if (_manualStartAfterGrab)
                        HOperatorSet.GrabImageStart(_hOpenScope.AcqHandle,
                            -1);
                }
        }
        catch (Exception e)
        {
            Log.Video.Warn(e);
        }

        //Prevent halcon grab image freeze
        try
        {
            // Runs after every way out of the loop, including exceptions; errors here are ignored.
            _hOpenScope.AcqHandle.SetParam("do_abort_grab", "true");
        }
        catch
        {
            // ignored
        }
    }

#region Dispose

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The stop flag and the abort are set under the lock so that they fall between worker
    /// iterations. Join runs after the lock is released because the worker needs the lock to finish
    /// its iteration or to see the flag. With isDisposing false only the disposed flag is set.
    /// _isDisposed is set even if a step throws, so a second call does nothing.
    /// </summary>
    private void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed) return;
            if (isDisposing)
            {
                lock (_acqMutex)
                {
                    _stopThread = true;

                    try
                    {
                        _hOpenScope.AcqHandle.SetParam("do_abort_grab", "true");
                    }
                    catch
                    {
                        // ignored
                    }
                }

                try
                {
                    _workerThread.Join(); //Requires _stopThread = true
                }
                catch (Exception e)
                {
                    Log.Video.Warn(e);
                }
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Only marks the instance disposed; the worker thread is not stopped from here.
    /// </summary>
    ~GrabScope()
    {
        Dispose(false);
    }

#endregion

    /// <summary>
    /// Holds everything the callback needs about one frame. BufPtr points into HalconImage, so it
    /// is valid only until that image is disposed.
    /// </summary>
    public struct Image
    {
        /// <summary>
        ///     Number of frames dropped (increment), null if not supported by camera
        /// </summary>
        public uint? NewFramesDropped { get; internal set; }

        /// <summary>
        ///     The grabbed image that owns BufPtr; the receiver disposes it once it is done with
        ///     the buffer
        /// </summary>
        public HObject HalconImage { get; internal set; }

        public IntPtr BufPtr { get; internal set; }

        /// <summary>
        /// Width × height in bytes, from CalcSize.
        /// </summary>
        public int BufSize { get; internal set; }

        /// <summary>
        /// Taken from the grabbed image's time; it is used for duplicate detection and is mapped
        /// onto the application clock by GrabToSinkClockSync.
        /// </summary>
        public DateTime HalconImageTime { get; internal set; }

        public Size Size { get; internal set; }
        /// <summary>
        /// Null when the camera does not expose the incomplete-buffer flag.
        /// </summary>
        public bool? IsIncomplete { get; internal set; }

        /// <summary>
        ///     Camera side frame timestamp, null if not supported by camera
        /// </summary>
        public long? FrameTimestamp { get; internal set; }
    }
}
