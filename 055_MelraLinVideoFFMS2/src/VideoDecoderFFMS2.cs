/*
 * Wraps FFMS2 to open one video file, index it and decode its frames by number or by nearest
 * timestamp. Load reuses the ".index" file beside the video when it matches, or builds a new index
 * and may write it out. It then creates a video source for the first video track and maps each
 * frame's PTS to TimeSpan ticks in both directions, from which TimeStart, TimeStop, Duration and
 * Resolution follow. A static lock serializes Load across all instances, while a per-instance lock
 * serializes frame fetching and disposal. One native error buffer, allocated in the constructor
 * and shared through _ffmsErrorInfo, receives the error text of every FFMS2 call.
 */
using System.Diagnostics.Metrics;
using System.IO;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Utilities;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;

namespace MelraLin.Video.FFMS2;

using MelraLin.Video.FFMS2.Interop;
using Lock = System.Threading.Lock;
using BinarySearchUtils = MelraLin.MotionCatalyst.DomainModel.Utils.BinarySearchUtils;

public sealed class VideoDecoderFFMS2 : IDisposable
{
    /// <summary>
    /// Native buffer of _errMsgLength bytes that FFMS2 writes error text into via
    /// _ffmsErrorInfo.Buffer; it is disposed only by Dispose(true), not by the finalizer.
    /// </summary>
    private readonly AllocatorMarshalAllocHGlobal.NativeLocalAllocHandle _errMsg;
    private readonly FileInfo _file;
    /// <summary>
    /// When true, Load saves a freshly built index to the ".index" file beside the video, but only
    /// if no such file exists yet.
    /// </summary>
    private readonly bool _writeIndex;

    private bool _isDisposed = false;
    /// <summary>
    /// Maps timestamp ticks to frame number; assigned through the TimeToFrame setter so that
    /// _timeToFrameKeysList is rebuilt with it.
    /// </summary>
    private SortedDictionary<long, int> _timeToFrame = null;
    /// <summary>
    /// Ascending copy of _timeToFrame's keys, taken from the SortedDictionary, so binary search can
    /// run on it.
    /// </summary>
    private List<long> _timeToFrameKeysList = null;
    private bool _loaded = false;
    /// <summary>
    /// Static, so it serializes Load, including FFMS_Init and index file handling, across every
    /// instance in the process.
    /// </summary>
    private static readonly object ApiLock = new object();
    /// <summary>
    /// A field rather than a local so each FFMS2 call can take it by ref; Load reads ErrorType,
    /// SubType and Buffer after calls to choose which exception to throw.
    /// </summary>
    private FFMS2.FFMS_ErrorInfo _ffmsErrorInfo;
    private const int _errMsgLength = 1024;

    /// <summary>
    /// Upper limit for the number of decoder threads handed to FFMS2.
    /// </summary>
    private const int MaxDecodeThreads = 8;

    /// <summary>
    /// Example: 16 processors give 8 threads, 4 give 4, and 1, 0 or a negative count give 1.
    /// </summary>
    internal static int ResolveDecodeThreadCount(int processorCount)
    {
        if (processorCount > 1)
        {
            return Math.Min(processorCount, MaxDecodeThreads);
        }

        return 1;
    }

    /// <summary>
    /// Taken by GetFrame, GetFrameClosest and Dispose, but not by Load, which uses ApiLock instead.
    /// </summary>
    private readonly Lock _syncRoot = new Lock();

    /// <summary>
    /// Only validates the file and prepares the error buffer; no FFMS2 call happens until Load.
    /// </summary>
    public unsafe VideoDecoderFFMS2(FileInfo file, bool writeIndex = true)
    {
        ArgumentNullException.ThrowIfNull(file, nameof(file));

        if (!file.Exists)
        {
            throw new FileNotFoundException("Video file not found", file.FullName);
        }

        _file = file;
        _writeIndex = writeIndex;

        _errMsg = AllocatorMarshalAllocHGlobal.Allocate(_errMsgLength);
        // BufferSize matches the allocated length, so FFMS2 writes at most _errMsgLength bytes
        // into _errMsg.
        _ffmsErrorInfo = new FFMS2.FFMS_ErrorInfo()
        {
            Buffer = (sbyte*)(void*)(NativeBuffer)_errMsg,
            BufferSize = _errMsgLength,
            ErrorType = 0,
            SubType = 0
        };
    }

    /// <summary> Uses <see href="https://github.com/FFMS/ffms2/blob/master/src/core/track.cpp#L132"/> </summary>
    private unsafe (SortedDictionary<long, int>, SortedDictionary<int, long>) LoadFrames(
        out TimeSpan timeStampMin, out TimeSpan timeStampMax)
    {
        // Reads VideoSource and VideoProps, so Load calls this only after both are set.
        var track = FFMS2.FFMS_GetTrackFromVideo(VideoSource);
        var timebase = FFMS2.FFMS_GetTimeBase(track);

        var timeToFrame = new SortedDictionary<long, int>();
        var frameToTime = new SortedDictionary<int, long>();
        // Starting at the extremes lets the first frame set both bounds; with zero frames they
        // stay MaxValue and MinValue.
        timeStampMin = TimeSpan.MaxValue;
        timeStampMax = TimeSpan.MinValue;

        var pnum = timebase->Num;
        var pden = timebase->Den;
        for (var i = 0; i < VideoProps->NumFrames; i++)
        {
            var frameInfo = FFMS2.FFMS_GetFrameInfo(track, i);
            // PTS is in units of timebase (pnum/pden milliseconds).
            // ticks = PTS * pnum/pden * (10,000 ticks per millisecond).
            // Use long integer arithmetic with rounding to avoid float precision loss.
            var numerator = (Int128)frameInfo->PTS * pnum * 10000L;
            // Rounds half away from zero before dividing. Example: PTS 1, Num 1001, Den 30 gives
            // 10,010,000, plus 15 is 10,010,015, divided by 30 is 333,667 ticks. Int128 keeps PTS
            // * Num * 10000 from overflowing.
            var rounded = numerator >= 0 ? numerator + pden / 2 : numerator - pden / 2;
            var integerTicks = (long)(rounded / pden);
            var timestamp = TimeSpan.FromTicks(integerTicks);

            timeStampMin = timeStampMin.Min(timestamp);
            timeStampMax = timeStampMax.Max(timestamp);

            // If two frames round to the same tick, the later frame wins in timeToFrame, while
            // frameToTime still holds both.
            timeToFrame[timestamp.Ticks] = i;
            frameToTime[i] = timestamp.Ticks;
        }

        return (timeToFrame, frameToTime);
    }

    private void CheckDisposed()
    {
        // Throws ObjectDisposedException once Dispose has set _isDisposed.
        ObjectDisposedException.ThrowIf(_isDisposed, this);
    }

    #region Properties

    /// <summary>
    /// Duration of the video
    /// </summary>
    public TimeSpan Duration { get; private set; }

    /// <summary>
    /// Number of frame per second as a precise ratio
    /// </summary>
    public Rational Resolution { get; private set; }

    /// <summary>
    /// The start time of the video
    /// </summary>
    public TimeSpan TimeStart { get; private set; }

    /// <summary>
    /// The end time of the video
    /// </summary>
    public TimeSpan TimeStop { get; private set; }

    /// <summary>
    /// Index of the Frame, to the Time
    /// </summary>
    public SortedDictionary<int, long> FrameToTime { get; private set; } = null;

    /// <summary>
    /// Index of the Time, to the Frame
    /// </summary>
    public SortedDictionary<long, int> TimeToFrame
    {
        get => _timeToFrame;
        private set
        {
            _timeToFrame = value;
            if (value != null)
            {
                // Copies the keys in ascending order, as SortedDictionary enumerates them.
                _timeToFrameKeysList = [.. value.Keys];
            }
        }
    }

    public unsafe FFMS2.FFMS_VideoProperties* VideoProps { get; private set; } = null;
    public unsafe FFMS2.FFMS_VideoSource* VideoSource { get; private set; } = null;

    #endregion

    #region IDispose

    /// <summary>
    /// Destroys the native video source but skips disposing _errMsg, since isDisposing is false.
    /// </summary>
    ~VideoDecoderFFMS2()
    {
        Dispose(false);
    }

    // Implement IDisposable.
    public void Dispose()
    {
        Dispose(isDisposing: true);
        // Native resources are already released, so the finalizer no longer needs to run.
        GC.SuppressFinalize(this);
    }

    private unsafe void Dispose(bool isDisposing)
    {
        // Holding the same lock as GetFrame and GetFrameClosest means no frame is being decoded
        // while the source is destroyed.
        using var _ = _syncRoot.EnterScope();

        if (_isDisposed)
        {
            return;
        }

        // Free Native Memory
        try
        {
            FFMS2.FFMS_DestroyVideoSource(VideoSource);

            VideoSource = null;

            if (isDisposing)
            {
                _errMsg.Dispose();
            }
        }
        finally
        {
            // Set in finally so that even a failed destroy marks the object disposed; later calls
            // then throw in CheckDisposed and a second Dispose returns early.
            _isDisposed = true;
        }
    }

    #endregion

    /// <summary>
    /// Returns a frame pointer from the FFMS2 video source, or null when decoding fails, which
    /// GetFrameInternal logs.
    /// </summary>
    public unsafe FFMS2.FFMS_Frame* GetFrame(int frameNumber = 0)
    {
        using var _ = _syncRoot.EnterScope();

        CheckDisposed();

        return GetFrameInternal(frameNumber);
    }

    public unsafe FFMS2.FFMS_Frame* GetFrameClosest(TimeSpan time)
    {
        using var _ = _syncRoot.EnterScope();

        CheckDisposed();

        // SortedDictionary.Keys has no indexer, so materialize once when the video is loaded and use that list.
        if (_timeToFrameKeysList is null || _timeToFrame is null || _timeToFrameKeysList.Count == 0)
        {
            return null;
        }

        var frameNumber = ResolveNearestFrameNumber(_timeToFrameKeysList, _timeToFrame!, time.Ticks);
        if (frameNumber < 0)
        {
            return null;
        }

        return GetFrameInternal(frameNumber);
    }

    /// <summary>
    /// Returns -1 for an empty key list, an index outside the list, or a key absent from
    /// timeToFrame; otherwise returns the frame mapped to the key picked by
    /// BinarySearchIndexOfNearest.
    /// </summary>
    internal static int ResolveNearestFrameNumber(
        List<long> sortedKeys,
        IReadOnlyDictionary<long, int> timeToFrame,
        long ticks)
    {
        if (sortedKeys.Count == 0)
        {
            return -1;
        }

        var idx = BinarySearchUtils.BinarySearchIndexOfNearest(sortedKeys, ticks);
        if (idx < 0 || idx >= sortedKeys.Count)
        {
            return -1;
        }

        return timeToFrame.TryGetValue(sortedKeys[idx], out var frameNumber)
            ? frameNumber
            : -1;
    }

    private unsafe FFMS2.FFMS_Frame* GetFrameInternal(int frameNumber = 0)
    {
        // On failure FFMS2 fills _ffmsErrorInfo, whose type and subtype are written to the log.
        FFMS2.FFMS_Frame* frame = FFMS2.FFMS_GetFrame(VideoSource, frameNumber, ref _ffmsErrorInfo);

        if (frame == null)
        {
            Log.Video.Info($"Failed to decode video frame {frameNumber}, due to {_ffmsErrorInfo.ErrorType}.{_ffmsErrorInfo.SubType}.");
        }

        return frame;
    }

    /// <summary>
    /// Returns at once after a successful load; _loaded is checked before ApiLock is taken.
    /// </summary>
    public unsafe void Load(IProgress<double> progress, CancellationToken cancellationToken)
    {
        if (_loaded)
        {
            return;
        }

        DateTimeOffset start = DateTimeOffset.Now;

        lock (ApiLock)
        {
            using var swScope = new StopwatchScope("Ffms2VideoPlayer.Load(): Loading " + _file.FullName);

            FFMS2.FFMS_Init(0, 1);

            FFMS2.FFMS_Index* ind = null;
            try
            {
                // Returning non-zero from the callback asks FFMS2 to cancel indexing
                TIndexCallback TIndexCallbackStatic = (current, total, _) =>
                {
                    // Reports a fraction of the work done, e.g. 50 of 200 units gives 0.25.
                    progress?.Report(current / (double)total);

                    return cancellationToken.IsCancellationRequested ? 1 : 0;
                };

                var fileMainPath = _file.FullName;
                var fileIndexPath = fileMainPath + ".index";
                // Interning this string below makes every instance in the process that loads the
                // same path lock the same object, so reading and writing that index file never
                // overlap.
                var fileIndexLockPath = "VideoDecoderFFMS2_" + fileIndexPath;

                // First, try reading an existing index
                try
                {
                    var fileIndexLock = string.Intern(fileIndexLockPath);
                    // ReSharper disable once LockStatementProblem
                    lock (fileIndexLock)
                    {
                        if (File.Exists(fileIndexPath))
                        {
                            using var _ = swScope.Create("ReadIndex");
                            ind = FFMS2.FFMS_ReadIndex(fileIndexPath, ref _ffmsErrorInfo);
                            if (ind == null)
                            {
                                throw new FFMS2Exception(_ffmsErrorInfo);
                            }

                            // Non-zero means the index does not match this video; it is dropped so
                            // that a new one is built below.
                            if (FFMS2.FFMS_IndexBelongsToFile(ind, _file.FullName, ref _ffmsErrorInfo) != 0)
                            {
                                FFMS2.FFMS_DestroyIndex(ind);
                                ind = null;
                            }
                        }
                    }
                }
                catch (FFMS2Exception ffmsException)
                    when (ffmsException.Message.Contains("was not created with the expected FFMS2 version") ||
                          ffmsException.Message.Contains("A different FFmpeg build was used to create"))
                {
                    // Index was created with a different version - delete and recreate
                    Log.Video.Info("Index was created with wrong version, deleting file: " + fileIndexPath);
                    // Chosen by the exception's message text; the stale file is deleted so the
                    // rebuilt index can be written later.
                    File.Delete(fileIndexPath);
                    ind = null;
                }
                catch (FFMS2Exception ffmsException)
                {
                    // Log warning but continue to create a new index
                    Log.Video.Warn(ffmsException, "Unable to read video file index, deleting file: " + fileIndexPath);
                    // Any other read failure also deletes the file and falls through to building a
                    // new index.
                    File.Delete(fileIndexPath);
                    ind = null;
                }

                // Second, if unsuccessful, create a new index
                if (ind == null)
                {
                    // Create indexer
                    FFMS2.FFMS_Indexer* indexer;
                    {
                        using var _ = swScope.Create("CreateIndexer");
                        indexer = FFMS2.FFMS_CreateIndexer(_file.FullName, ref _ffmsErrorInfo);
                    }
                    // A null indexer means the file could not be opened for indexing, so the error
                    // is raised before any indexing starts.
                    if (indexer == null)
                    {
                        throw new FFMS2Exception(_ffmsErrorInfo);
                    }

                    // Index the file
                    using (var _ = swScope.Create("DoIndexing"))
                    {
                        // Pin the delegate so GC doesn't collect it during native TIndexCallback use
                        using var pinnedCallback = new DisposableGCHandle(TIndexCallbackStatic);

                        // The progress callback only runs during DoIndexing2, which is why it is
                        // registered here.
                        FFMS2.FFMS_SetProgressCallback(indexer, TIndexCallbackStatic, null);
                        ind = FFMS2.FFMS_DoIndexing2(indexer, 0, ref _ffmsErrorInfo);
                    }
                }

                // Indexing cancellation is recognized by error type or message, but the throw
                // happens only if the token is really cancelled; the next line also covers a token
                // cancelled after a cached index was read.
                if (_ffmsErrorInfo.ErrorType == FFMS2.FFMS_Errors.FFMS_ERROR_CANCELLED ||
                    new string(_ffmsErrorInfo.Buffer).Contains("indexing cancelled by user"))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                cancellationToken.ThrowIfCancellationRequested();

                if (ind == null)
                {
                    throw new FFMS2Exception(_ffmsErrorInfo);
                }

                // Skips writing when the file already exists, so an index written by another load
                // is left as it is.
                if (_writeIndex)
                {
                    var fileIndexLock = string.Intern(fileIndexLockPath);
                    // ReSharper disable once LockStatementProblem
                    lock (fileIndexLock)
                    {
                        if (!File.Exists(fileIndexPath))
                        {
                            using var _ = swScope.Create("WriteIndex");
                            if (FFMS2.FFMS_WriteIndex(fileIndexPath, ind, ref _ffmsErrorInfo) != 0)
                            {
                                throw new FFMS2Exception(_ffmsErrorInfo);
                            }
                        }
                    }
                }

                using (var _ = swScope.Create("CreateVideoSource"))
                {
                    // A negative track number means the index holds no video track.
                    var trackNumber = FFMS2.FFMS_GetFirstTrackOfType(ind, (int)FFMS2.FFMS_TrackType.FFMS_TYPE_VIDEO, ref _ffmsErrorInfo);
                    if (trackNumber < 0)
                    {
                        throw new FFMS2Exception(_ffmsErrorInfo);
                    }

                    // Decoder threads come from ResolveDecodeThreadCount, and normal seek mode is
                    // used.
                    VideoSource = FFMS2.FFMS_CreateVideoSource(_file.FullName, trackNumber, ind, ResolveDecodeThreadCount(Environment.ProcessorCount), (int)FFMS2.FFMS_SeekMode.FFMS_SEEK_NORMAL, ref _ffmsErrorInfo);
                }
                // Error info is mapped to specific .NET exceptions before the generic null check
                // on VideoSource, so file read, missing file, bad argument and mismatch errors
                // keep their own types.
                if (_ffmsErrorInfo.ErrorType == FFMS2.FFMS_Errors.FFMS_ERROR_PARSER &&
                    _ffmsErrorInfo.SubType == FFMS2.FFMS_Errors.FFMS_ERROR_FILE_READ)
                {
                    throw new FileLoadException(new string(_ffmsErrorInfo.Buffer));
                }
                if (_ffmsErrorInfo.ErrorType == FFMS2.FFMS_Errors.FFMS_ERROR_INDEX &&
                    _ffmsErrorInfo.SubType == FFMS2.FFMS_Errors.FFMS_ERROR_NO_FILE)
                {
                    throw new FileNotFoundException(new string(_ffmsErrorInfo.Buffer));
                }
                if (_ffmsErrorInfo.ErrorType == FFMS2.FFMS_Errors.FFMS_ERROR_INDEX &&
                    _ffmsErrorInfo.SubType == FFMS2.FFMS_Errors.FFMS_ERROR_INVALID_ARGUMENT)
                {
                    throw new System.ArgumentException(new string(_ffmsErrorInfo.Buffer));
                }

                if (_ffmsErrorInfo.ErrorType == FFMS2.FFMS_Errors.FFMS_ERROR_INDEX &&
                    _ffmsErrorInfo.SubType == FFMS2.FFMS_Errors.FFMS_ERROR_FILE_MISMATCH)
                {
                    throw new InvalidOperationException(new string(_ffmsErrorInfo.Buffer));
                }

                if (VideoSource == null)
                {
                    throw new FFMS2Exception(_ffmsErrorInfo);
                }
            }
            finally
            {
                // The index is freed on every path, whether the video source was created or an
                // exception was thrown.
                if (ind != null)
                {
                    FFMS2.FFMS_DestroyIndex(ind);
                }
            }

            using (var _ = swScope.Create("GetVideoProperties"))
            {
                // VideoProps points into data of the video source, so it is only valid until
                // Dispose destroys VideoSource.
                VideoProps = FFMS2.FFMS_GetVideoProperties(VideoSource);
            }

            using (var _ = swScope.Create("LoadFrames"))
            {
                var (timeToFrame, frameToTime) = LoadFrames(out var minTime, out var maxTime);

                TimeToFrame = timeToFrame;
                FrameToTime = frameToTime;
                TimeStart = minTime;
                TimeStop = maxTime;
            }

            // Spans first to last frame timestamp, so the display time of the last frame is not
            // included.
            Duration = TimeStop - TimeStart;

            var reportedRatio = new Rational(VideoProps->FPSNumerator, VideoProps->FPSDenominator);
            var frameCount = VideoProps->NumFrames;
            if (frameCount > 1 && Duration > TimeSpan.Zero)
            {
                // Example: 300 frames over 9.98 s measures 29.96 fps, stored as 29960/1000.
                var measuredFps = (frameCount - 1) / Duration.TotalSeconds;
                var reportedFps = reportedRatio.Denominator > 0
                    ? (double)reportedRatio.Numerator / reportedRatio.Denominator
                    : 0d;

                // The measured rate is always used when there are at least two frames and a
                // positive duration; the log line is only emitted when it differs from the
                // reported rate by more than 2%. Example: reported 30 and measured 29.96 differ by
                // 0.04, under 0.6, so there is no log; measured 25 would be logged.
                Resolution = new Rational((int)Math.Round(measuredFps * 1000.0), 1000);

                if (reportedFps <= 0 || Math.Abs(reportedFps - measuredFps) > reportedFps * 0.02)
                {
                    Log.Video.Info($"Using measured average frame rate {measuredFps:F2} fps over reported {reportedFps:F2} fps ({frameCount} frames in {Duration.TotalSeconds:F3}s)");
                }
            }
            else
            {
                // With one frame or zero duration no rate can be measured, so the container's
                // reported ratio is kept.
                Resolution = reportedRatio;
            }

            // Set only after every step succeeded; an exception leaves _loaded false, so a later
            // Load call starts over.
            _loaded = true;
            Log.Video.Info($"Loaded {_file} in [{DateTimeOffset.Now - start:g}].");
        }
    }
}
