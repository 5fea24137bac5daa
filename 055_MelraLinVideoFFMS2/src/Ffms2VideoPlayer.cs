/*
 * Wraps the FFMS2 native library to open one video file, reuse or build an on-disk index for it,
 * create a video source, and decode frames by frame number or by timestamp. The constructor only
 * checks the file and allocates an unmanaged error buffer. Load must finish before frames can be
 * decoded, because it sets VideoSource, VideoProps, TimeToFrame and the timing properties. Load
 * runs all its FFMS2 calls under one static lock shared by every instance, while GetFrame and
 * Dispose share a per-instance lock so a frame is never decoded while the source is being
 * destroyed. A single error-info struct pointing at the unmanaged buffer is passed by ref to every
 * native call and holds the most recent error.
 */
#pragma warning disable SA1623

#pragma warning disable SA1636

#pragma warning disable SA1649

#pragma warning disable SA1600

#pragma warning disable SA1629

using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.NetFx;
using MelraLin.Utils.Types;
using MelraLin.Video.FFMS2.Interop;
using MelraLin.Video.Utilities;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace MelraLin.Video.FFMS2
{
    using static MelraLin.Video.FFMS2.Interop.FFMS2;

    public sealed unsafe partial class Ffms2VideoPlayer : IDisposable
    {
        /// <summary>
        /// Size in bytes of the unmanaged buffer FFMS2 writes error text into; it is also passed as
        /// BufferSize so messages are cut to fit.
        /// </summary>
        private const int _errMsgLength = 1024;
        /// <summary>
        /// Owns the unmanaged memory that _ffmsErrorInfo.Buffer points into, so it must stay alive
        /// as long as any native call can write an error; it is released only on explicit Dispose.
        /// </summary>
        private readonly AllocatorMarshalAllocHGlobal.SafeLocalAllocHandle _errMsg;
        private readonly FileInfo _file;

        /// <summary>
        /// Per-instance lock held by both GetFrame overloads and by Dispose; Load does not take it
        /// and uses ApiLock instead.
        /// </summary>
        private readonly object _syncRoot = new();
        /// <summary>
        /// When true, Load saves a freshly built index next to the video so later loads can read it
        /// instead of re-indexing.
        /// </summary>
        private readonly bool _writeIndex;

        private bool _isDisposed;
        /// <summary>
        /// Timestamp-to-frame map produced by LoadFrames; it stays null until Load succeeds.
        /// </summary>
        private SortedDictionary<long, int> _timeToFrame;
        /// <summary>
        /// Ascending copy of the map's keys, rebuilt by the TimeToFrame setter, so a binary search
        /// can return a position.
        /// </summary>
        private List<long> _timeToFrameKeysList;
        /// <summary>
        /// Set only at the very end of a successful Load, so later calls return at once and a Load
        /// that threw can be retried.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Mutable struct passed by ref to native calls so the error type, subtype and message they
        /// write are kept here.
        /// </summary>
        private FFMS_ErrorInfo _ffmsErrorInfo;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="file">Video file to read.</param>
        /// <exception cref="ArgumentNullException"><paramref name="file"/> is <see langword="null"/>.</exception>
        /// <exception cref="FileNotFoundException"><paramref name="file"/> doesn't exist.</exception>
        public Ffms2VideoPlayer(FileInfo file, bool writeIndex = true)
        {
            if (file is null)
            {
                throw new ArgumentNullException(nameof(file));
            }

            if (!file.Exists)
            {
                throw new FileNotFoundException("Video file not found", file.FullName);
            }

            _file = file;
            _writeIndex = writeIndex;
            // Allocated before the error-info struct is built, because the struct stores the
            // buffer's raw pointer.
            _errMsg = AllocatorMarshalAllocHGlobal.Allocate(_errMsgLength);
            // Starts with success codes, so the ErrorType checks in Load react only to errors a
            // native call has written.
            _ffmsErrorInfo = new()
            {
                Buffer = (sbyte*)_errMsg.DangerousGetHandle(),
                BufferSize = _errMsgLength,
                ErrorType = FFMS_ErrorType.FFMS_ERROR_SUCCESS,
                SubType = FFMS_ErrorSubType.FFMS_ERROR_SUCCESS
            };
        }

        /// <summary>
        /// Makes sure the object wasn't disposed.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If the object is disposed.</exception>
        private void CheckDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(Ffms2VideoPlayer));
            }
        }

        /// <summary>
        /// The dictionary of presentation time-stamps to video frame indices.
        /// </summary>
        public SortedDictionary<long, int> TimeToFrame
        {
            get { return _timeToFrame; }
            private set
            {
                _timeToFrame = value;
                if (value != null)
                {
                    // SortedDictionary keys cannot be indexed, so they are copied into a list in
                    // ascending order for GetFrame(TimeSpan).
                    _timeToFrameKeysList = new List<long>(value.Keys);
                }
            }
        }

        /// <summary>
        /// The parsed video properties.
        /// </summary>
        public FFMS_VideoProperties* VideoProps { get; private set; }

        /// <summary>
        /// The video source, retrieved from <see cref="FFMS_CreateVideoSource(string, int, FFMS_Index*, int, FFMS_Seek, ref FFMS_ErrorInfo)"/>.
        /// </summary>
        public FFMS_VideoSource* VideoSource { get; private set; }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~Ffms2VideoPlayer()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool isDisposing)' method.
            Dispose(isDisposing: false);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in 'Dispose(bool isDisposing)' method.
            Dispose(isDisposing: true);
            // Both native and managed resources are already released, so the finalizer would have
            // nothing left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs under _syncRoot so a concurrent GetFrame cannot use VideoSource while it is
        /// destroyed; the finally marks the object disposed even if destruction throws, so it is
        /// never attempted twice.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            lock (_syncRoot)
            {
                try
                {
                    if (_isDisposed)
                    {
                        return;
                    }

                    // The native video source is released on both the explicit and the finalizer
                    // path; it is still null here if Load never succeeded.
                    FFMS_DestroyVideoSource(VideoSource);
                    VideoSource = null;

                    // Managed objects such as the buffer handle are touched only on explicit
                    // disposal, since during finalization they may already have been finalized.
                    if (isDisposing)
                    {
                        _errMsg.Dispose();
                    }
                }
                finally
                {
                    _isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Gets the frame with the specified <paramref name="frameNumber"/>.
        /// </summary>
        /// <param name="frameNumber">The index of the frame to get.</param>
        /// <returns>The video frame with the specified index.</returns>
        public FFMS_Frame* GetFrame(int frameNumber = 0)
        {
            lock (_syncRoot)
            {
                // Checked inside the lock so disposal cannot slip in between the check and the
                // decode.
                CheckDisposed();
                // A decode failure is logged and returned as a null pointer rather than thrown.
                return GetFrameInternal(frameNumber);
            }
        }

        /// <summary>
        /// Gets the frame nearest to the specified <paramref name="time"/>.
        /// </summary>
        /// <param name="time">The time stamp of the frame to retrieve.</param>
        /// <returns>The video frame at the specified time.</returns>
        public FFMS_Frame* GetFrame(TimeSpan time)
        {
            lock (_syncRoot)
            {
                CheckDisposed();
                // The key list is null until Load has set TimeToFrame, so a time lookup before
                // loading yields a null frame.
                if(_timeToFrameKeysList is null)
                {
                    return null;
                }
                // Keys are compared with time.Ticks, 100 ns units, so 0.5 s becomes 5,000,000. The
                // returned value is a position in the sorted key list, not a dictionary value, and
                // it is used directly as the frame number.
                var closestFramesIndex = BinarySearchUtils.BinarySearchIndexOfNearest(_timeToFrameKeysList, time.Ticks);
                // Re-enters the int overload, which locks _syncRoot again; Monitor locks are
                // re-entrant, so this does not deadlock.
                return GetFrame(closestFramesIndex);
            }
        }

        /// <summary>
        /// Gets the frame with the specified <paramref name="frameNumber"/>, assuming the object is not disposed.
        /// </summary>
        /// <param name="frameNumber">The index of the frame to get.</param>
        /// <returns>The video frame with the specified index.</returns>
        private FFMS_Frame* GetFrameInternal(int frameNumber = 0)
        {
            var frame = FFMS_GetFrame(VideoSource, frameNumber, ref _ffmsErrorInfo);
            // A null frame pointer is the failure signal; the cause is read back from the shared
            // error struct.
            if ((nint)frame == 0)
            {
                Log.Video.Info($"Failed to decode video frame {frameNumber}, due to {_ffmsErrorInfo.ErrorType}.{_ffmsErrorInfo.SubType}");
            }

            return frame;
        }

        /// <summary>
        /// Static, so only one Load across all players talks to FFMS2 at a time; GetFrame and
        /// Dispose do not take this lock.
        /// </summary>
        private static readonly object ApiLock = new();

        /// <summary>
        /// Loads the associated video file.
        /// </summary>
        /// <param name="progress">Lets the caller track progress.</param>
        /// <param name="cancellationToken">Cancels the operation.</param>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> called for cancellation.</exception>
        public void Load(IProgress<double> progress, CancellationToken cancellationToken)
        {
            // Returns early once a previous Load has completed successfully.
            if (_loaded)
            {
                return;
            }

            var start = DateTimeOffset.Now;
            lock (ApiLock) // all FFMS API calls are thread-unsafe
            using (var stopWatch = new StopwatchScope($"{nameof(Ffms2VideoPlayer)}.{nameof(Load)}(): Loading {_file.FullName}"))
            {
                FFMS_Init(0, 1);

                FFMS_Index* index = null;
                // Reports indexing progress as current/total, so 250 of 1000 reports 0.25.
                // Returning 1 once the token is cancelled asks FFMS2 to stop indexing, which is
                // how cancellation reaches the native code.
                var cbIndex = new TIndexCallback((current, total, _) =>
                {
                    progress?.Report((double)current / total);
                    return cancellationToken.IsCancellationRequested ? 1 : 0;
                });

                try
                {
                    // The index cache sits beside the video, for example clip.mp4 becomes
                    // clip.mp4.index.
                    var indexFile = _file.FullName + ".index";
                    // string.Intern returns one instance for equal strings, so every player in the
                    // process that opens this video locks the same object around reading and
                    // writing its index file.
                    var indexFileLock = string.Intern("Ffms2VideoPlayer_" + indexFile);

                    try
                    {
                        lock (indexFileLock)
                        {
                            if (File.Exists(indexFile))
                            {
                                using var scope = stopWatch.Create("ReadIndex");
                                // A null index means the file could not be read; the exception is
                                // handled below by deleting the file.
                                index = FFMS_ReadIndex(indexFile, ref _ffmsErrorInfo);
                                if ((nint)index == 0)
                                {
                                    throw new FFMS2Exception(_ffmsErrorInfo);
                                }

                                // A nonzero result means the index does not belong to this video,
                                // so it is dropped and rebuilt; the file itself stays, and the
                                // write step below skips files that already exist.
                                if (FFMS_IndexBelongsToFile(index, _file.FullName, ref _ffmsErrorInfo) != default)
                                {
                                    FFMS_DestroyIndex(index);
                                    index = null;
                                }
                            }
                        }
                    }
                    catch (FFMS2Exception ex) when (ex.Message.Contains(
                        "was not created with the expected FFMS2 version") || ex.Message.Contains(
                        "A different FFmpeg build was used to create"))
                    {
                        // Indexes from another FFMS2 or FFmpeg build are recognised by message
                        // text, logged at info level and deleted so that a fresh index gets built.
                        Log.Video.Info("Index was created with wrong version, deleting file: " + indexFile);
                        File.Delete(indexFile);
                        index = null;
                    }
                    catch (FFMS2Exception ex)
                    {
                        // Any other read failure is logged as an error, and the file is deleted
                        // and rebuilt the same way.
                        Log.Video.Error(ex, "Unable to read video file index, deleting file: " + indexFile);
                        File.Delete(indexFile);
                        index = null;
                    } 

                    // Reached with a null index when there was no file, the index belonged to
                    // another file, or reading failed; in each case the video is indexed from
                    // scratch.
                    if ((nint)index == 0)
                    {
                        FFMS_Indexer* indexer;
                        using (var scope1 = stopWatch.Create("CreateIndexer"))
                        {
                            indexer = FFMS_CreateIndexer(_file.FullName, ref _ffmsErrorInfo);
                        }

                        if ((nint)indexer == 0)
                        {
                            throw new FFMS2Exception(_ffmsErrorInfo);
                        }

                        using var scope2 = stopWatch.Create("DoIndexing");
                        // Keeps the callback delegate held through a GC handle for the whole
                        // indexing call, so the pointer handed to native code stays valid.
                        using var hndl = new DisposableGCHandle(cbIndex);
                        FFMS_SetProgressCallback(indexer, cbIndex, null);
                        // Abort mode makes an indexing error end indexing, which leaves a null
                        // index and an error in _ffmsErrorInfo.
                        index = FFMS_DoIndexing2(indexer, (int)FFMS_IndexErrorHandling.FFMS_IEH_ABORT, ref _ffmsErrorInfo);
                    }

                    // Cancellation is detected by error type or by message text, but it throws
                    // only if the token really was cancelled.
                    if (_ffmsErrorInfo.ErrorType == FFMS_ErrorType.FFMS_ERROR_CANCELLED
                        || new string(_ffmsErrorInfo.Buffer).Contains("indexing cancelled by user"))
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    // Checked again so a cancel that arrives after indexing still stops before the
                    // index is written or a source is created.
                    cancellationToken.ThrowIfCancellationRequested();
                    if ((nint)index == 0)
                    {
                        throw new FFMS2Exception(_ffmsErrorInfo);
                    }

                    // The write runs under the same interned lock and only when no file exists; a
                    // failed write aborts the whole Load even though the index in memory is
                    // usable.
                    if (_writeIndex)
                    {
                        lock (indexFileLock)
                        {
                            if (!File.Exists(indexFile))
                            {
                                using var scope = stopWatch.Create("WriteIndex");
                                if (FFMS_WriteIndex(indexFile, index, ref _ffmsErrorInfo) != default)
                                {
                                    throw new FFMS2Exception(_ffmsErrorInfo);
                                }
                            }
                        }
                    }

                    using (var scope = stopWatch.Create("CreateVideoSource"))
                    {
                        // Uses the first video track; a negative result means the file has none.
                        var trackNumber =
                            FFMS_GetFirstTrackOfType(index, FFMS_TrackType.FFMS_TYPE_VIDEO, ref _ffmsErrorInfo);
                        if (trackNumber < 0)
                        {
                            throw new FFMS2Exception(_ffmsErrorInfo);
                        }
                        VideoSource = FFMS_CreateVideoSource(_file.FullName, trackNumber,
                        index, 1, FFMS_Seek.FFMS_SEEK_AGGRESSIVE, ref _ffmsErrorInfo);
                    }

                    // Specific FFMS2 error pairs become standard .NET exceptions carrying FFMS2's
                    // message text; they are checked before the generic null check below.
                    if (_ffmsErrorInfo.ErrorType == FFMS_ErrorType.FFMS_ERROR_PARSER
                        && _ffmsErrorInfo.SubType == FFMS_ErrorSubType.FFMS_ERROR_FILE_READ)
                    {
                        throw new FileLoadException(new string(_ffmsErrorInfo.Buffer));
                    }

                    if (_ffmsErrorInfo.ErrorType == FFMS_ErrorType.FFMS_ERROR_INDEX
                        && _ffmsErrorInfo.SubType ==
                        FFMS_ErrorSubType.FFMS_ERROR_NO_FILE)
                    {
                        throw new FileNotFoundException(new string(_ffmsErrorInfo.Buffer));
                    }

                    if (_ffmsErrorInfo.ErrorType == FFMS_ErrorType.FFMS_ERROR_INDEX && _ffmsErrorInfo.SubType == FFMS_ErrorSubType.FFMS_ERROR_INVALID_ARGUMENT)
                    {
                        throw new ArgumentException(new string(_ffmsErrorInfo.Buffer));
                    }

                    if (_ffmsErrorInfo.ErrorType == FFMS_ErrorType.FFMS_ERROR_INDEX && _ffmsErrorInfo.SubType == FFMS_ErrorSubType.FFMS_ERROR_FILE_MISMATCH)
                    {
                        throw new InvalidOperationException(new string(_ffmsErrorInfo.Buffer));
                    }

                    // Any other failure that leaves no video source is raised as an
                    // FFMS2Exception.
                    if ((nint)VideoSource == 0)
                    {
                        throw new FFMS2Exception(_ffmsErrorInfo);
                    }
                }
                finally
                {
                    // The index is freed on every path, success or exception, once the video
                    // source has been created from it.
                    if ((nint)index != 0)
                    {
                        FFMS_DestroyIndex(index);
                    }
                }

                using (var scope = stopWatch.Create("GetVideoProperties"))
                {
                    // Read after the index is freed but still under ApiLock; the pointer is
                    // dereferenced below for the frame rate.
                    VideoProps = FFMS_GetVideoProperties(VideoSource);
                }

                using (var scope = stopWatch.Create($"{nameof(LoadFrames)}"))
                {
                    // Assigning through the property also rebuilds the key list used by
                    // GetFrame(TimeSpan).
                    TimeToFrame = LoadFrames(out var ts, out var te);
                    TimeStart = ts;
                    TimeStop = te;
                }

                Duration = TimeStop - TimeStart;
                // Holds the frame rate as a numerator/denominator pair, for example 30000/1001 for
                // about 29.97 fps.
                Resolution = new Rational((*VideoProps).FPSNumerator, (*VideoProps).FPSDenominator);

                // Set last, so any exception above leaves the player unloaded and Load can be
                // called again.
                _loaded = true;
                Log.Video.Info($"Loaded {_file} in [{DateTimeOffset.Now - start:g}].");
            }
        }

        /// <summary>
        /// Span between TimeStart and TimeStop; it stays TimeSpan.Zero until Load succeeds.
        /// </summary>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// The video average framerate.
        /// </summary>
        public Rational Resolution { get; private set; }

        /// <summary>
        ///  The timestamp of the earliest known video PTS.
        /// </summary>
        public TimeSpan TimeStart { get; private set; }

        /// <summary>
        /// The timestamp of the end of playable video.
        /// </summary>
        public TimeSpan TimeStop { get; private set; }
    }
}
