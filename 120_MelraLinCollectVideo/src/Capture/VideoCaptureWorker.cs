/*
 * Wraps the streamer of one video source. The factory creates it on the first OpenAsync, and later
 * calls reuse it. The lifecycle runs open, start, stop, close. Each step that fails is logged and
 * rethrown as a VideoCaptureWorkerException carrying the source and this worker's instance number.
 * CurrentState reports NotLoaded until OpenAsync pushes the streamer's own state stream into the
 * subject. StartAsync depends on a prior OpenAsync because it needs the streamer, and it replaces
 * any earlier acquisition scope, which CloseAsync and Dispose also release.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Collect.Core.Video;
using MotionCatalyst.Logging;
using ReactiveUI;
using StreamerState = MelraLin.Collect.Core.Video.StreamerState;

namespace MelraLin.Collect.Video.Capture
{
    /// <summary>
    /// Takes a <see cref="VideoSource"/>
    /// </summary>
    public sealed class VideoCaptureWorker : ReactiveObject, IVideoCaptureWorker
    {
        public VideoCaptureWorker(VideoSource videoSource, IStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> streamerFactory)
        {
            ArgumentNullException.ThrowIfNull(videoSource);
            _streamerFactory = streamerFactory ?? throw new ArgumentNullException(nameof(streamerFactory));
            VideoSource = videoSource;

            // Switch follows only the newest inner observable, so subscribers move from the
            // initial NotLoaded stream to the streamer's stream once OpenAsync publishes it,
            // without subscribing again.
            CurrentState = _currentState.Switch()
                .CastToNonBlocking();
        }

        public VideoSource VideoSource { get; }

        public INonBlockingObservable<StreamerState> CurrentState { get; }

        public void Dispose()
        {
            if (_isDisposed) return;
            try
            {
                _currentState.Dispose();
                _acqScope?.Dispose();
                _streamer?.Dispose();
             
            }
            finally
            {
                // Set in finally so a throw during disposal still marks the worker disposed, and a
                // second Dispose returns early instead of retrying.
                _isDisposed = true;
            }
        }

        public async Task CloseAsync()
        {
            try
            {
                // The acquisition scope is released before the streamer is closed; with no
                // streamer yet, closing does nothing.
                _acqScope?.Dispose();

                // stop video capture
                if (_streamer != null) await _streamer.CloseAsync();
            }
            catch (Exception e)
            {
                Log.Video.Warn(e, "Failed to open {0}", VideoSource);
                throw new VideoCaptureWorkerException(VideoCaptureWorkerException.VideoCaptureExceptionTypeEnum.CloseFailed, e, VideoSource, _instanceNumber);
            }
        }

        /// <exception cref="VideoCaptureWorkerException">Error Opening</exception>
        public async Task OpenAsync()
        {
            try
            {
                // The ??= keeps an existing streamer, so calling OpenAsync again never creates a
                // second one; a null from the factory becomes an InvalidOperationException, which
                // the catch below turns into OpenFailed.
                var streamer = _streamer ??= _streamerFactory.TryCreateStreamer(VideoSource) 
                                             ?? throw new InvalidOperationException("Failed to create streamer")
                                                .AddData(VideoSource, nameof(VideoSource));
                
                // Publishing the streamer's state stream before awaiting its open lets subscribers
                // see the states raised while it opens.
                _currentState.OnNext(streamer.CurrentState);
                
                await streamer.OpenAsync(VideoSource);
            }
            catch (Exception e)
            {
                Log.Video.Warn(e, "Failed to open {0}", VideoSource);
                
                var errorMsg = "There is a problem opening \"" + VideoSource.Name + "\". Please try a different camera.";
                
                throw new VideoCaptureWorkerException(VideoCaptureWorkerException.VideoCaptureExceptionTypeEnum.OpenFailed,
                    errorMsg, e, VideoSource, _instanceNumber);
            }
        }

        /// <exception cref="VideoCaptureWorkerException">Error Starting</exception>
        public async Task<AcquisitionScope> StartAsync(TimeSpan videoBufferLength, IReadOnlyList<IVideoSink> videoSinks)
        {
            Log.Video.Info("Starting {0} with buffer size {1}", VideoSource, videoBufferLength);
            
            try
            {
                // The source's VideoDelay setting is handed to the new scope as its sync
                // correction.
                var syncCorrection = VideoSource.SettingsCommon.VideoDelay;
                Log.Video.Info("{0} {1} SyncCorrection: {2}", _instanceNumber, VideoSource.Name, syncCorrection);
                
                // The previous scope is disposed first; if the start below throws, _acqScope is
                // not reassigned and still refers to that disposed scope.
                _acqScope?.Dispose();
                // Without a prior OpenAsync there is no streamer, and the NullReferenceException
                // raised in the arguments is caught and reported as StartCaptureFailed.
                _acqScope = await AcquisitionScope.StartStreamerAndCreateAsync(
                    VideoSource, 
                    videoSinks, 
                    _streamer ?? throw new NullReferenceException("_streamer is null"),
                    videoBufferLength, 
                    syncCorrection, 
                    _instanceNumber);

                return _acqScope;
            }
            catch (Exception e)
            {
                Log.Video.Warn(e, "Failed to start {0}", VideoSource);
                
                var errorMsg = "There is a problem starting capture with \"" + VideoSource.Name + "\". Please try a different camera.";
                throw new VideoCaptureWorkerException(VideoCaptureWorkerException.VideoCaptureExceptionTypeEnum.StartCaptureFailed,
                    errorMsg, e, VideoSource, _instanceNumber);
            }
        }

        /// <exception cref="VideoCaptureWorkerException">Error while stopping</exception>           
        public async Task StopAsync()
        {
            // With no streamer, stopping is a no-op and does not throw.
            try
            {
                // stop video capture
                if (_streamer != null) await _streamer.StopAsync();
            }
            catch (Exception e)
            {
                Log.Video.Error(e, "Failed to stop _streamer");
                throw new VideoCaptureWorkerException(VideoCaptureWorkerException.VideoCaptureExceptionTypeEnum.StopCaptureFailed,
                    e, VideoSource, _instanceNumber);
            }
        }
        
        /// <summary>
        /// Both this and GetStatistics return null until OpenAsync has created a streamer.
        /// </summary>
        public MelraLin.MotionCatalyst.DomainModel.Video.IVideoSourceConfigurator? GetConfig() => _streamer?.GetConfig();
        
        public VideoStreamerStatistics? GetStatistics() => _streamer?.GetStatistics();
        
        private readonly IStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> _streamerFactory;
        /// <summary>
        /// Null until the first OpenAsync; after that it stays the same instance until Dispose.
        /// </summary>
        private IVideoSourceStreamer? _streamer;
        private AcquisitionScope? _acqScope;

        /// <inheritdoc cref="ObservableExtensions.CastToNonBlocking{T}"/>
        private readonly BehaviorSubject<IObservable<StreamerState>> _currentState =
            new(Observable.Return(StreamerState.NotLoaded));

        private bool _isDisposed;
        /// <summary>
        /// Each worker takes the next value of the static counter when it is constructed, and that
        /// number appears in log lines and exceptions to tell workers apart.
        /// </summary>
        private readonly long _instanceNumber = ThreadSafeCounter.Increase();
         
        private static readonly ThreadSafeCounter ThreadSafeCounter = new(0);
    }
}
