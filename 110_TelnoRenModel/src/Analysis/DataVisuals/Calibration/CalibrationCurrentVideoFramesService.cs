/*
 * Collects a few video frames per camera for calibration, either from live capture or from the
 * active playback takes. The capture path attaches a buffering sink to each video source, keeps
 * the first three frames each sink delivers, and polls for up to one second until every source has
 * three. The playback path runs one thread-pool task per video clip and takes the frame closest to
 * each bookmark time. Both paths send their frames through DecodeFrameIfNecessary, which shares
 * one decoder held under _decoderLock.
 */
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.Filtering;
using MelraLin.Video.FFMS2;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MotionCatalyst.Logging;
using Console = System.Diagnostics.Debug;
using CalibrationVideoFrames = TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration.CalibrationVideoFrames;

namespace TelnoRen.Model.Analysis.DataVisuals.Calibration
{
    public sealed class CalibrationCurrentVideoFramesService :
        Interfaces.Analysis.DataVisuals.Calibration.ICalibrationCurrentVideoFramesService
    {
        private readonly ICaptureModel _captureModel;
        private readonly IPlaybackModel _playbackModel;
        /// <summary>
        /// Shared by the capture and playback paths and touched only inside _decoderLock; it stays
        /// null while the incoming media type needs no decoding.
        /// </summary>
        private IVideoStreamDecoder? _decoder;
        private readonly object _decoderLock = new();

        public CalibrationCurrentVideoFramesService(IPlaybackModel playbackModel, ICaptureModel captureModel)
        {
            _playbackModel = playbackModel;
            _captureModel = captureModel;
        }

        // Run the capture collection on the thread pool
        public Task<List<CalibrationVideoFrames>> GetImagesFromCaptureAsync() =>
            Task.Run(CollectImagesFromCaptureAsync);

        /// <summary>
        /// Takes ownership of frameRef and disposes it on exit, so the caller owns only the
        /// returned reference, which is either the decoded frame or a new share of the input.
        /// </summary>
        private Ref<IVideoFrame> DecodeFrameIfNecessary(Ref<IVideoFrame> frameRef)
        {
            lock (_decoderLock)
            {
                // Do a decode if necessary, since we may have a compressed format
                using var _ = frameRef;
                // May create or replace _decoder to match this frame's media type, or leave it
                // null for frames that are already raw.
                VideoFilterChain.CheckAndCreateDecoderIfNeeded(ref _decoder, frameRef.Value.MediaType);
                if (_decoder is null)
                {
                    return frameRef.Share();
                }

                // The start time is read before the frame goes to the decoder and is passed back
                // so the decoded output keeps the same timestamp.
                var time = frameRef.Value.MediaTimeStart;
                // The decoder gets its own reference because the local frameRef is disposed when
                // the block ends.
                _decoder.SendFrame(frameRef.Share());

                // Any result other than FrameAvailable, such as the decoder waiting for more
                // input, falls through and returns the undecoded frame instead.
                if (_decoder.ReceiveVideoFrame(out var vfrRef, time) == MelraLin.Video.FFmpeg.Encoder.FFEncoderCodecContext.ReceivePacketResultEnum.FrameAvailable)
                {
                    using var __ = vfrRef;
                    return vfrRef.Value.Share();
                }

                return frameRef.Share();
            }
        }

        private async Task<List<CalibrationVideoFrames>> CollectImagesFromCaptureAsync()
        {
            var frameCollection = new List<CalibrationVideoFrames>();

            // Keeps only the video sources from the capture sources and casts them so their video
            // devices and sinks can be used.
            var vSources = _captureModel.CaptureSources.Connect().Filter(v => v is ICaptureModelSourceVideo)
                .Transform(v => (ICaptureModelSourceVideo)v).AsObservableList();

            // Disposing the group when the method returns detaches every sink, so callbacks stop
            // adding frames after collection ends.
            using var group = new DisposableGroup();

            foreach (var vSource in vSources.Items)
            {
                // This cast throws if a source's VideoSource is not a VideoSourceIdentifier.
                var id = (VideoSourceIdentifier)vSource.VideoDevice.VideoSource;

                var dvid = new DataVisualViewIdentifier
                {
                    VideoSourceIdentifier = id.Identifier,
                    ViewPort = ViewPort.Undefined,
                    CameraAngle = vSource.VideoDevice.VideoSource.CameraAngle,
                    State = SystemStateEnum.LiveCapture,
                    VideoRotation = vSource.VideoDevice.VideoSource.SettingsCommon.Rotate,
                };
                var frames = new List<Ref<IVideoFrame>>();
                // No clip id is passed for live capture; the playback path supplies the clip's id
                // here.
                var cvf = new CalibrationVideoFrames(dvid, null,
                    frames);
                frameCollection.Add(cvf);

                var disposable = vSource.AddVideoSinkBuffering(new VideoSinkCallback(vf =>
                {
                    // Counts 0, 1 and 2 each add a frame, so each source keeps exactly three; from
                    // the fourth frame on, the incoming frame is released.
                    if (frames.Count <= 2)
                    {
                        frames.Add(DecodeFrameIfNecessary(vf));
                    }
                    else
                    {
                        vf.Dispose();
                    }
                }));

                // Sinks that come back null have nothing to detach and are not tracked.
                if (disposable is not null)
                {
                    group.Add(disposable);
                }
            }

            // Polls every 50 ms for at most one second; on timeout the lists may hold fewer than
            // three frames, and with no video sources All is true at once, so an empty list
            // returns immediately.
            var start = DateTime.Now;
            while (DateTime.Now - start < 1.s())
            {
                if (frameCollection.All(list => list.VideoFrames.Count >= 3))
                {
                    break;
                }
                await Task.Delay(.05.s());
            }

            return frameCollection;
        }

        public async Task<List<CalibrationVideoFrames>> GetImagesFromPlaybackAsync()
        {
            var frameCollection = new List<CalibrationVideoFrames>();

            var taskBag = new List<Task>();
            // Takes the latest snapshot of the active takes; viewports with no take are skipped.
            foreach (var (viewPort, takeWithData) in _playbackModel.ActivePlaybackTakes.Latest())
            {
                if (takeWithData is null) continue;
                foreach (var videoClip in takeWithData.Entity.Data.Video)
                {
                    // One task per clip; clips decode in parallel but serialize on the shared
                    // decoder lock.
                    taskBag.Add(Task.Run(() =>
                    {
                        var list = new List<Ref<IVideoFrame>>();
                        var videoFile = videoClip.VideoFilePath;
                        // The player is disposed when the task finishes; the frames come out
                        // through Share, so their references are separate from the player's.
                        using var videoFileNet = new VideoPlayerFFMS2(new(videoFile));
                        videoFileNet.Load();
                        // Use primary video frames via bookmarks
                        foreach (var bm in takeWithData.Entity.Bookmarks)
                        {
                            var frame = videoFileNet.GetFrameClosest(bm.Time);
                            // Missing frames are logged and skipped, so a clip's list can hold
                            // fewer frames than there are bookmarks.
                            if (!frame.HasValue)
                            {
                                Log.Analysis.Warn($"Failed to get closest frame for video clip {videoClip}");
                                continue;
                            }

                            list.Add(DecodeFrameIfNecessary(frame.Value.Share()));
                        }

                        var id = new VideoSourceIdentifier(videoFile, MelraLin.DomainModel.Video.VideoSourceTypeEnum.Undefined);
                        var cvf = new CalibrationVideoFrames(
                            new DataVisualViewIdentifier
                            {
                                VideoSourceIdentifier = id.Identifier,
                                ViewPort = viewPort,
                                CameraAngle = CameraAngleNameParseHelper.ParseCameraAngle(videoClip.Angle),
                                State = SystemStateEnum.PlaybackAsynchronous,
                                VideoRotation = videoClip.Rotation
                            },
                            videoClip.id,
                            list);
                        // Tasks add concurrently, so the result order follows task completion, not
                        // clip order.
                        lock (frameCollection)
                        {
                            frameCollection.Add(cvf);
                        }
                    }));
                }
            }
            // An exception from any clip task surfaces here and no list is returned.
            await Task.WhenAll(taskBag);

            return frameCollection;
        }
    }
}
