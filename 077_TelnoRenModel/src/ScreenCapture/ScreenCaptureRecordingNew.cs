/*
 * Records one monitor to an MP4 file on a dedicated background thread. StartAsync validates the
 * monitor, builds the encoder and starts Run, and its task completes once Run has opened the
 * screen reader and the encoding session, or faults if either fails. Pause, resume and the capture
 * loop share the recorded-time state under _timeLock, and the loop blocks on _running while
 * paused. StopAsync cancels _stop and returns _finished, which completes after Run has ended and
 * the encoder has finished the file. Dispose also joins the thread before releasing the encoder
 * and subjects, and StartAsync may be called only once.
 */
using System.Diagnostics;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Core.GPU;
using MelraLin.Video.Encoding;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Interop.Win32;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using Size = MelraLin.Utils.Types.Size;
using VideoException = MelraLin.Video.Core.VideoException;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.ScreenCapture;

/// <summary>
/// One recording of <see cref="ScreenCapFactoryNew"/>: a capture thread copies the monitor's area (GDI BitBlt
/// from the screen) once per frame period into a BGRA frame and encodes it; frames are stamped on a fixed
/// frame grid of the recorded time (paused time not counted), so a slow copy skips grid slots instead of
/// stretching the video. A screen that cannot be read (BitBlt fails, e.g. while the desktop is locked) is
/// reported Unavailable and gets no frame until it can be read again. The audio device is not recorded
/// by this pipeline (no audio stream is muxed); the DirectShow pipeline records it.
/// </summary>
internal sealed class ScreenCaptureRecordingNew : IScreenCaptureService
{
    /// <summary>
    /// Source of the readings that RecordedTime subtracts, so recorded time depends only on
    /// differences between readings.
    /// </summary>
    private readonly IPrecisionClock _clock;
    private readonly VideoFramesEncoderFactory _encoderFactory;
    private readonly FFEncoderOptions _videoEncoderOptions;
    /// <summary>
    /// Read only for the warning logged when an audio device is passed.
    /// </summary>
    private readonly FFEncoderOptions? _audioEncoderOptions;
    private readonly int _framesPerSecond;
    private readonly string? _recordingAdapterVendor;
    private readonly ScreenCaptureBackendEnum _backend;
    /// <summary>
    /// Starts at zero, and as a BehaviorSubject it hands a new subscriber the last recorded time.
    /// </summary>
    private readonly BehaviorSubject<TimeSpan> _duration = new(TimeSpan.Zero);
    /// <summary>
    /// Raised from the capture thread only when readability changes.
    /// </summary>
    private readonly Subject<ScreenCaptureAvailability> _availability = new();
    private readonly Subject<Exception> _failed = new();
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// Set means "not paused". Stop and Dispose also set it so that a thread blocked while paused
    /// wakes up and sees the cancellation.
    /// </summary>
    private readonly ManualResetEventSlim _running = new(true);
    /// <summary>
    /// Guards _paused, _recordedBeforePause and _runningSince as one unit, because RecordedTime
    /// reads all three together.
    /// </summary>
    private readonly object _timeLock = new();
    private Thread? _thread;
    /// <summary>
    /// Stays null until StartAsync, so StopAsync before a start returns a completed task.
    /// </summary>
    private TaskCompletionSource? _finished;
    private VideoFramesEncoder? _encoder;
    /// <summary>
    /// Sum of the running intervals closed by pauses.
    /// </summary>
    private TimeSpan _recordedBeforePause;
    /// <summary>
    /// Clock reading at start or at the last resume.
    /// </summary>
    private TimeSpan _runningSince;
    private bool _paused;
    private bool _disposed;

    public ScreenCaptureRecordingNew(IPrecisionClock clock, VideoFramesEncoderFactory encoderFactory, FFEncoderOptions videoEncoderOptions,
        FFEncoderOptions? audioEncoderOptions, int framesPerSecond, string? recordingAdapterVendor, ScreenCaptureBackendEnum backend)
    {
        _clock = clock;
        _encoderFactory = encoderFactory;
        _videoEncoderOptions = videoEncoderOptions;
        _audioEncoderOptions = audioEncoderOptions;
        _framesPerSecond = framesPerSecond;
        _recordingAdapterVendor = recordingAdapterVendor;
        _backend = backend;
    }

    public IObservable<TimeSpan> Duration => _duration;

    public IObservable<ScreenCaptureAvailability> ScreenAvailability => _availability;

    public IObservable<Exception> Failed => _failed;

    public Task StartAsync(StartArgs args)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (_thread is not null)
        {
            throw new InvalidOperationException("This screen recording was already started");
        }

        var monitor = args.SourceMonitor;
        if (!monitor.TryRefresh())
        {
            throw new VideoException(VideoErrorEnum.VideoSourceNotFound, "The monitor to record cannot be read");
        }

        var bounds = monitor.Bounds;
        // Encoders take even dimensions only; an odd last column/row is left out.
        var width = bounds.Width & ~1;
        var height = bounds.Height & ~1;
        // Reached only for an area that is zero or one pixel wide or high, or negative.
        if (width <= 0 || height <= 0)
        {
            throw new VideoException(VideoErrorEnum.VideoSourceNotFound, $"The monitor to record has no area ({bounds.Width}x{bounds.Height})");
        }

        // The backend setting is only logged; capture always goes through GdiScreenReader.
        if (_backend != ScreenCaptureBackendEnum.Auto)
        {
            Log.Video.Info($"Screen capture backend {_backend} requested; this pipeline reads the screen through GDI");
        }

        if (args.AudioDevice is not null)
        {
            Log.Video.Warn($"The screen capture pipeline records no audio; audio device '{args.AudioDevice.Name}' is not recorded" +
                           (_audioEncoderOptions is null ? string.Empty : $" (audio codec {_audioEncoderOptions.AudioAvCodecName} unused)"));
        }

        // BGRA with full-range RGB matches the bytes of the 32-bit DIB that GdiScreenReader
        // copies.
        var mediaType = ImageMediaType.Cache.CreateCached(
            new ImageFormat(ImagePixelFormatEnum.BGRA, ColorRange.JPEG, ColorSpace.RGB), new Size(width, height));
        var adapter = RecordingAdapterSelector.GetAdapterForEncoder(_videoEncoderOptions, _recordingAdapterVendor);
        _encoder = _encoderFactory.CreateInstance(args.OutputFile, VideoFileContainerFormat.Mp4,
            new VideoStreamSetup(mediaType, TimeBaseConfig.ForFixedFrameRate(_framesPerSecond)), null, _videoEncoderOptions,
            adapter: adapter);

        Log.Video.Info($"Screen capture of {bounds.Width}x{bounds.Height} at ({bounds.X},{bounds.Y}), {_framesPerSecond} FPS, " +
                       $"codec {_videoEncoderOptions.VideoAvCodecName} -> {args.OutputFile.FullName}");

        // Continuations run asynchronously, so awaiting code never runs inline on the capture
        // thread.
        var started = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _finished = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Set before the thread starts, so the first slot counts from this moment.
        _runningSince = _clock.GetTimeSpan();
        // The origin comes from bounds, but the size comes from mediaType, which holds the even
        // dimensions.
        _thread = new Thread(() => Run(mediaType, bounds.X, bounds.Y, started))
        {
            IsBackground = true,
            Name = "Screen capture"
        };
        _thread.Start();
        return started.Task;
    }

    public Task PauseAsync()
    {
        lock (_timeLock)
        {
            if (!_paused)
            {
                _paused = true;
                // Closes the current interval: started at 10 s and paused at 14 s adds 4 s.
                _recordedBeforePause += _clock.GetTimeSpan() - _runningSince;
                // The capture thread then blocks at _running.Wait on its next loop turn.
                _running.Reset();
            }
        }

        return Task.CompletedTask;
    }

    public Task ResumeAsync()
    {
        lock (_timeLock)
        {
            if (_paused)
            {
                _paused = false;
                // Opens a new interval, so the time spent paused is never counted.
                _runningSince = _clock.GetTimeSpan();
                _running.Set();
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>Ends the capture thread, which finishes the file; completes when the file is complete.</summary>
    public Task StopAsync()
    {
        if (_finished is null)
        {
            return Task.CompletedTask;
        }

        _stop.Cancel();
        // Wakes a thread parked in _running.Wait so it can leave the loop.
        _running.Set();
        return _finished.Task;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        _stop.Cancel();
        _running.Set();
        // Joining is skipped on the capture thread itself, for example when a Failed subscriber
        // disposes, because a thread joining itself would never return.
        if (_thread is not null && Thread.CurrentThread != _thread)
        {
            _thread.Join();
        }

        // The encoder is disposed only after the thread has ended, so Run is no longer using it.
        _encoder?.Dispose();
        _duration.Dispose();
        _availability.Dispose();
        _failed.Dispose();
        _running.Dispose();
        _stop.Dispose();
    }

    private TimeSpan RecordedTime()
    {
        lock (_timeLock)
        {
            // While paused the value is frozen at the total before the pause.
            return _paused ? _recordedBeforePause : _recordedBeforePause + (_clock.GetTimeSpan() - _runningSince);
        }
    }

    private void Run(ImageMediaType mediaType, int left, int top, TaskCompletionSource started)
    {
        var ct = _stop.Token;
        var allocator = new FFNativeImageAllocator(null);
        // At 30 FPS the period is about 33.3 ms.
        var period = TimeSpan.FromSeconds(1.0 / _framesPerSecond);
        // Null makes the first read always publish an availability value.
        bool? available = null;
        long nextFrame = 0;
        try
        {
            using var screen = new GdiScreenReader(left, top, mediaType.Size.Width, mediaType.Size.Height);
            using var encoder = _encoder!.StartEncoding(ct);
            // Setup succeeded, so StartAsync's task completes here.
            started.TrySetResult();

            while (!ct.IsCancellationRequested)
            {
                // Throws OperationCanceledException on cancellation; the filtered catch below
                // treats that as a normal end.
                _running.Wait(ct);
                var recorded = RecordedTime();
                // Truncating division gives the grid slot: at 30 FPS, 100 ms recorded gives slot
                // 3.
                var slot = (long)(recorded.Ticks / period.Ticks);
                if (slot < nextFrame)
                {
                    // Sleeps until the start of the next unfilled slot: with nextFrame 4 and 100
                    // ms recorded, it waits about 33 ms. Cancellation signals the wait handle, so
                    // the sleep ends early.
                    var wait = TimeSpan.FromTicks(nextFrame * period.Ticks) - recorded;
                    ct.WaitHandle.WaitOne(wait > TimeSpan.Zero ? wait : TimeSpan.Zero);
                    continue;
                }

                // A failed BitBlt returns false rather than throwing, so the loop keeps running
                // while the screen cannot be read.
                var readable = screen.Read();
                if (readable != available)
                {
                    available = readable;
                    _availability.OnNext(readable ? ScreenCaptureAvailability.Available : ScreenCaptureAvailability.Unavailable);
                }

                if (readable)
                {
                    encoder.EncodeVideoFrame(CreateFrame(allocator, mediaType, screen, slot, period), TimeSpan.Zero);
                }

                // Advances even when the screen was unreadable, so that slot is skipped rather
                // than retried.
                nextFrame = slot + 1;
                _duration.OnNext(recorded);
            }

            // Disposing the encoder (end of the using) writes the rest of the file.
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Screen capture failed");
            // If StartAsync's task has not completed yet, its caller gets the error and _finished
            // completes normally. Otherwise the error goes to whoever awaits StopAsync and to
            // Failed subscribers, unless the recording is disposed.
            if (started.TrySetException(ex))
            {
                _finished!.TrySetResult();
            }
            else
            {
                _finished!.TrySetException(ex);
                if (!_disposed)
                {
                    _failed.OnNext(ex);
                }
            }

            // Skips the normal completion below.
            return;
        }
        finally
        {
            // A cancellation during setup ends in the empty catch, so this keeps StartAsync's task
            // from never completing.
            started.TrySetResult();
        }

        // Reached after the loop exits or is cancelled, when the using blocks have already
        // disposed the reader and finished the file.
        _finished!.TrySetResult();
    }

    private static Ref<IVideoFrame> CreateFrame(FFNativeImageAllocator allocator, ImageMediaType mediaType, GdiScreenReader screen,
        long slot, TimeSpan period)
    {
        // A new image is allocated for each frame, and its ownership passes to the VideoFrame
        // through Own.
        var image = allocator.Alloc(mediaType, new NativeImageSize(mediaType));
        try
        {
            var buffer = image.GetBuffer(0);
            // The line size may be larger than width times 4, so CopyTo copies row by row.
            var lineSize = image.GetLineSize(0);
            screen.CopyTo(buffer.DangerousGetHandle(), lineSize);
            // The frame spans its own grid slot, so skipped slots leave gaps in time instead of
            // stretching neighbouring frames.
            var start = TimeSpan.FromTicks(slot * period.Ticks);
            return new VideoFrame(image.Own(), start, start + period).Own<IVideoFrame>();
        }
        catch
        {
            // Frees the image only on failure; on success the frame owns it.
            image.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Copies an area of the screen into a top-down 32-bit DIB section (BGRA byte order) by GDI BitBlt.
    /// </summary>
    private sealed class GdiScreenReader : IDisposable
    {
        private const uint SrcCopy = 0x00CC0020;
        /// <summary>
        /// CaptureBlt also copies layered windows into the capture.
        /// </summary>
        private const uint CaptureBlt = 0x40000000;
        private readonly int _left;
        private readonly int _top;
        private readonly int _width;
        private readonly int _height;
        private readonly IntPtr _screenDc;
        private readonly IntPtr _memoryDc;
        private readonly IntPtr _bitmap;
        private readonly IntPtr _oldBitmap;
        private readonly IntPtr _bits;

        public GdiScreenReader(int left, int top, int width, int height)
        {
            _left = left;
            _top = top;
            _width = width;
            _height = height;
            // A device context for the whole screen, so _left and _top pick out the monitor's area
            // within it.
            _screenDc = User32.GetDC(IntPtr.Zero);
            if (_screenDc == IntPtr.Zero)
            {
                throw new VideoException(VideoErrorEnum.VideoSourceNotFound, "The screen cannot be read (GetDC failed)");
            }

            // A zero result is checked together with the bitmap below, because Release skips zero
            // handles.
            _memoryDc = CreateCompatibleDC(_screenDc);
            var info = new BITMAPINFOHEADER
            {
                biSize = (uint)Marshal.SizeOf<BITMAPINFOHEADER>(),
                biWidth = width,
                biHeight = -height, // top-down rows
                biPlanes = 1,
                biBitCount = 32
            };
            // _bits points at pixel memory owned by the bitmap and stays valid until the bitmap is
            // deleted.
            _bitmap = CreateDIBSection(_memoryDc, ref info, 0, out _bits, IntPtr.Zero, 0);
            if (_memoryDc == IntPtr.Zero || _bitmap == IntPtr.Zero || _bits == IntPtr.Zero)
            {
                Release();
                throw new VideoException(VideoErrorEnum.VideoSourceNotFound, "The screen cannot be read (no bitmap for the copy)");
            }

            // Selecting the bitmap makes BitBlt write into _bits. The previous bitmap is kept so
            // it can be restored before the DC is deleted.
            _oldBitmap = SelectObject(_memoryDc, _bitmap);
        }

        /// <summary>False when the screen cannot be read now.</summary>
        public bool Read() => Gdi32.BitBlt(_memoryDc, 0, 0, _width, _height, _screenDc, _left, _top, SrcCopy | CaptureBlt);

        public unsafe void CopyTo(IntPtr destination, int destinationLineSize)
        {
            // 32-bit DIB rows are already 4-byte aligned, so a source row is exactly width times 4
            // bytes (7680 for 1920 pixels).
            var rowBytes = _width * 4;
            for (var y = 0; y < _height; y++)
            {
                // The destination line size is the size limit, and MemoryCopy throws if a row does
                // not fit in it.
                Buffer.MemoryCopy((byte*)_bits + (long)y * rowBytes, (byte*)destination + (long)y * destinationLineSize,
                    destinationLineSize, rowBytes);
            }
        }

        public void Dispose() => Release();

        /// <summary>
        /// The constructor's failure path also uses this, with some handles still zero. The old
        /// bitmap is restored before the DC is deleted and the bitmap after it, so the bitmap is no
        /// longer selected when it is deleted.
        /// </summary>
        private void Release()
        {
            if (_memoryDc != IntPtr.Zero)
            {
                if (_oldBitmap != IntPtr.Zero)
                {
                    SelectObject(_memoryDc, _oldBitmap);
                }

                DeleteDC(_memoryDc);
            }

            if (_bitmap != IntPtr.Zero)
            {
                DeleteObject(_bitmap);
            }

            if (_screenDc != IntPtr.Zero)
            {
                User32.ReleaseDC(IntPtr.Zero, _screenDc);
            }
        }

        /// <summary>
        /// Field order and sizes must match the native header. A zero biCompression means
        /// uncompressed RGB.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAPINFOHEADER
        {
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateCompatibleDC(IntPtr hDc);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateDIBSection(IntPtr hDc, ref BITMAPINFOHEADER info, uint usage, out IntPtr bits, IntPtr section, uint offset);

        [DllImport("gdi32.dll")]
        private static extern IntPtr SelectObject(IntPtr hDc, IntPtr obj);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteDC(IntPtr hDc);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteObject(IntPtr obj);
    }
}
