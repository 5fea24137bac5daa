using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;

using DynamicData;

using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;

using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering;
using MelraLin.Video.FFmpeg.Encoder;
using MelraLin.Video.FFMS2;
using MotionCatalyst.Logging;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Utils.Extensions;
using SystemStateEnum = MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

namespace TelnoRen.Model.Analysis.DataVisuals.Calibration;

public sealed class CalibrationCurrentVideoFramesService : ICalibrationCurrentVideoFramesService
{
    private readonly ICaptureModel _captureModel;
    private readonly IPlaybackModel _playbackModel;

    public CalibrationCurrentVideoFramesService(
        IPlaybackModel     playbackModel,
        ICaptureModel      captureModel)
    {
        _playbackModel = playbackModel;
        _captureModel = captureModel;
    }

    public Task<List<CalibrationVideoFrames>> GetImagesFromCaptureAsync()
    {
        return Task.Run(async () =>
        {
            var frameCollection = new List<CalibrationVideoFrames>();

            var activeCaptureModels = _captureModel
                .CaptureSources.Connect()
                .Filter(v => v is ICaptureModelSourceVideo)
                .Transform(v => (ICaptureModelSourceVideo)v)
                .AsObservableList();

            using var disposable = new DisposableGroup();

            var decodedFramesCount = new List<Func<int>>();

            foreach (var capture in activeCaptureModels.Items)
            {
                var videoIdentifier = (VideoSourceIdentifier)capture.VideoDevice.VideoSource;

                var viewId = new DataVisualViewIdentifier
                {
                    VideoSourceIdentifier = videoIdentifier.Identifier,
                    ViewPort = ViewPort.A,
                    CameraAngle = (MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)capture.VideoDevice.VideoSource.CameraAngle,
                    State = SystemStateEnum.Capture,
                    VideoRotation = capture.VideoDevice.VideoSource.SettingsCommon.Rotate
                };

                var frames = new List<Ref<IVideoFrame>>();
                var skippedFrames = 0;
                IVideoStreamDecoder? cameraDecoder = null;

                var frameCollectionItem = new CalibrationVideoFrames(viewId, default, frames);

                frameCollection.Add(frameCollectionItem);

                // Hook events to process frames
                var disposableVideoSink = capture.AddVideoSinkBuffering(
                new VideoSinkCallback(
                    frame =>
                    {
                        // Each camera keeps at most three frames; after that every arriving frame
                        // is disposed at once, so the sink never holds more buffers than the wait
                        // loop needs.
                        if (frames.Count > 2)
                        {
                            frame.Dispose();
                        }
                        else
                        {
                            // Each camera has its own decoder, recreated when its media type
                            // changes.
                            if (DecodeFrameIfNecessary(frame, ref cameraDecoder) is { } decodedFrame)
                            {
                                frames.Add(decodedFrame);
                            }
                            else
                            {
                                // Counts frames the decoder consumed without returning a full
                                // picture, so an empty camera can be told apart from one that
                                // produced no frames at all.
                                skippedFrames++;
                            }
                        }

                    }));

                if (disposableVideoSink is not null)
                {
                    disposable.Add(disposableVideoSink);
                }

                // Added after the sink, so the decoder is released once no callback can use it.
                disposable.Add(Disposable.Create(() => cameraDecoder?.Dispose()));

                // A closure is stored rather than the number, because skippedFrames keeps changing
                // in the callback until the sinks are disposed.
                decodedFramesCount.Add(() => skippedFrames);
            }

            // Wait up to 1 second for every camera to yield 3 decodable frames.
            var startCollection = DateTime.Now;

            // Polls every 50 ms and stops after one second even if some cameras have fewer than
            // three frames, so a silent camera only shortens its own list and never blocks the
            // result.
            while (DateTime.Now - startCollection < 1.s() && !frameCollection.All(list => list.VideoFrames.Count >= 3))
            {
                await Task.Delay(0.05.s());
            }

            // Detaching the sinks here stops further callbacks before the lists are read and
            // returned.
            disposable.Dispose();

            // decodedFramesCount and frameCollection are filled in the same loop, so index i
            // refers to the same camera in both.
            for (int i = 0; i < frameCollection.Count; i++)
            {
                var skipped = decodedFramesCount[i]();

                // A camera that delivered nothing at all is not logged; only one whose frames all
                // failed to decode is.
                if (frameCollection[i].VideoFrames.Count == 0 && skipped > 0)
                {
                    Log.Analysis.Warn($"No decodable frame from {frameCollection[i].Identifier.VideoSourceIdentifier} within 1 s: {skipped} frames could not be decoded. That camera is not calibrated.");
                }
            }

            return frameCollection;
        });
    }

    /// <summary>
    /// Decodes the given frame if a decoder is needed for its media type, and disposes of the given frame.
    /// </summary>
    /// This method is important because sometimes the given frame contains a surface (e.g. NVIDIA CUDA)
    /// that isn't directly usable by ffmpeg. Therefore, we pass the frame in to the decoder, so it can
    /// be uploaded to a usable format.
    /// <param name="frameRef"></param>
    /// <param name="decoder"></param>
    /// <returns></returns>
    internal static Ref<IVideoFrame>? DecodeFrameIfNecessary(Ref<IVideoFrame> frameRef, ref IVideoStreamDecoder? decoder)
    {
        // The incoming reference is always disposed; callers get either a new shared reference or
        // null, so they must not dispose the frame they passed in.
        using (frameRef)
        {
            var frame = frameRef.Value;

            // If a decoder hasn't been created, OR is for a different media type, create and overwrite it here.
            VideoFilterChain.CheckAndCreateDecoderIfNeeded(ref decoder, frame.MediaType);

            if (decoder is not null)
            {
                // The start time is read before the frame is sent, so the decoded output can be
                // stamped with the input's time.
                var time = frame.MediaTimeStart;

                // Send the frame in to the decoder
                decoder.SendFrame(frameRef.Share());

                if (decoder.ReceiveVideoFrame(out var decodedFrame, time) is FFEncoderCodecContext.ReceivePacketResultEnum.Success)
                {
                    // It's received a full frame. Return that.
                    using (decodedFrame)
                    {
                        // Share gives the caller its own reference before the using block releases
                        // the decoder's one.
                        return decodedFrame.Value.Share();
                    }
                }

                // The decoder needed more frames, so we have no full buffer to return, skip this one.
                return null;
            }
            else
            {
                // If there's no decoder, there's no decoding necessary. Return the given frame as is.
                return frameRef.Share();
            }
        }
    }

    public async Task<List<CalibrationVideoFrames>> GetImagesFromPlaybackAsync()
    {
        var frameCollection = new List<CalibrationVideoFrames>();

        var taskCollection = new List<Task>();

        var entries = _playbackModel.ActivePlaybackTakes.Latest();

        foreach (var (viewPort, takeWithData) in entries)
        {
            // A view port can have no take loaded; it is skipped and adds no entry.
            if (takeWithData is null) continue;
            foreach (var videoClip in takeWithData.Entity.Data.Videos)
            {
                // Kick off a retrieval of the closest frames
                taskCollection.Add(Task.Run(() =>
                {
                    // A clip with no file path still adds an entry, with an empty frame list, so
                    // every clip in the take is represented.
                    var frames = new List<Ref<IVideoFrame>>();

                    var filePath = videoClip.VideoFilePathAbsolute;
                    IVideoStreamDecoder? clipDecoder = null;

                    // Special CCxT case of no video clips
                    if (!string.IsNullOrWhiteSpace(filePath))
                    {
                        using var videoPlayer = new VideoPlayerFFMS2(new FileInfo(filePath));

                        videoPlayer.Load(null);

                        // Take the frame closest to each bookmark.
                        foreach (var bookmark in takeWithData.Entity.Bookmarks)
                        {
                            if (videoPlayer.GetFrameClosest(bookmark.Time) is not {} frame)
                            {
                                Log.Analysis.Warn($"Failed to get closest frame for video clip {videoClip}");
                                // A bookmark with no matching frame is skipped, so a clip can end
                                // up with fewer frames than bookmarks.
                                continue;
                            }

                            // If a frame is returned, it needs decoding
                            if (DecodeFrameIfNecessary(frame, ref clipDecoder) is { } decodedFrame)
                            {
                                // And add it to the frames collection
                                frames.Add(decodedFrame);
                            }
                        }

                        clipDecoder?.Dispose();
                    }

                    // Identify the video file by its path
                    var videoDevice = new VideoSourceIdentifier(filePath, MelraLin.DomainModel.Video.VideoSourceTypeEnum.File);

                    // Create a CalibrationVideoFrames directly from the video clip
                    var frameCollectionItem = new CalibrationVideoFrames(
                        new DataVisualViewIdentifier
                        {
                            VideoSourceIdentifier = videoDevice.Identifier,
                            ViewPort              = viewPort,
                            CameraAngle           = (MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)CameraAngleNameParseHelper.ParseCameraAngle(videoClip.Angle),
                            State                 = SystemStateEnum.Playback,
                            VideoRotation         = videoClip.Rotation
                        },
                        VideoClipId : videoClip.Id,
                        VideoFrames   : frames);

                    // Return the created data
                    lock (frameCollection)
                    {
                        // The tasks add entries concurrently, so the list is locked; entries
                        // therefore arrive in completion order, not clip order.
                        frameCollection.Add(frameCollectionItem);
                    }
                }));
            }
        }

        await Task.WhenAll(taskCollection);

        return frameCollection;
    }
}
