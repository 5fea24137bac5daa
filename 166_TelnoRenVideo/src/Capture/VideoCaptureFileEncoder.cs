/*
 * Writes one captured interval of frames to an MP4 file through VideoFramesEncoder. The
 * constructor decides whether dropped-frame correction applies, and EncodeFramesAsync picks the
 * frame list, the constant or variable frame-rate time base and the progress scale before
 * encoding. EncodeFramesToFileAsync is the public entry: it checks the file extension, times the
 * encode for a log line, and removes the partly written file when the encode is cancelled.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Utils;
using MelraLin.Video.Core;
using MelraLin.Video.Encoding;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;

namespace TelnoRen.Video.Capture
{
    /// <summary>
    /// Encodes captured video frames into a video file
    /// </summary>
    public class VideoCaptureFileEncoder
    {
        public static VideoFileContainerFormat ContainerFormat { get; } = VideoFileContainerFormat.MP4;

        private readonly bool _correctDroppedFrames;
        private readonly IVideoFramesForInterval _videoFramesForInterval;
        private readonly VideoSource _videoSource;
        private readonly IVideoEncodingSettingsModel _videoEncodingSettingsModel;

        public VideoCaptureFileEncoder(
            IVideoFramesForInterval videoFramesForInterval,
            VideoSource videoSource,
            IVideoEncodingSettingsModel videoEncodingSettingsModel
        )
        {
            if (videoSource == null)
                throw new ArgumentNullException(nameof(videoSource));
            _videoFramesForInterval =
                videoFramesForInterval ?? throw new ArgumentNullException(nameof(videoFramesForInterval));
            _videoSource = videoSource;
            _videoEncodingSettingsModel = videoEncodingSettingsModel;
            InstanceDescription = videoSource.Name;
            // Sources of type VideoSourceHalcon get no dropped-frame correction; every other
            // source does.
            _correctDroppedFrames = !(videoSource is VideoSourceHalcon);
        }

        private async Task<int> EncodeFramesAsync(
            TimeSpan timeOffset,
            VideoFileContainerFormat destinationFileFormat,
            FileInfo destinationFileName,
            VideoSource videoSource,
            bool correctDroppedFrames,
            IProgress<double> progress,
            IApplicationPaths applicationPaths,
            CancellationToken cancellationToken = default)
        {
            var videoEncoderProfile = _videoEncodingSettingsModel.SelectedEncoderProfile.Latest();

            // Uses the helper's corrected frame list by default and falls back to the raw captured
            // frames when correction is off.
            var encodeVideoFrames = _videoFramesForInterval.VideoFramesHelper.VideoFrames;
            if (!correctDroppedFrames)
                encodeVideoFrames = _videoFramesForInterval.VideoFrames;

            // Deinterlacing in DeinterlaceFramerate mode yields two output fields per frame, so
            // progress is scaled by 2 in that mode and by 1 otherwise.
            var frameFieldCount = _videoFramesForInterval.VideoFramesHelper.SourceTransforms.DeinterlaceFilter.OutputMode == VideoDeinterlaceOutputModeEnum.DeinterlaceFramerate ? 2 : 1;

            VideoFramesEncoder.TimeBaseConfig timeBaseConfig;
            // Frame timing steady enough (standard deviation below 0.5) is encoded with a fixed
            // time base built from the average frame rate; any larger spread falls back to a
            // variable frame-rate time base.
            if (_videoFramesForInterval.VideoFramesHelper.VideoFramesStats.StandardDeviation < 0.5)
            {
                var averageFrameRate = _videoFramesForInterval.VideoFramesHelper.VideoFramesStats.AverageFrameRate;
                timeBaseConfig = VideoFramesEncoder.TimeBaseConfig.ForFixedFrameRate(averageFrameRate);
                Log.Video.Info($"{(VideoSourceIdentifier) videoSource}: Encoding with {videoEncoderProfile.EncoderOptions.VideoAvCodecName}, CFR mode, video TimeBase {timeBaseConfig.TimeBase.num}/{timeBaseConfig.TimeBase.den} based on a fixed framerate of {averageFrameRate}");
            }
            else
            {
                timeBaseConfig = VideoFramesEncoder.TimeBaseConfig.ForVariableFrameRate();
                Log.Video.Info($"{(VideoSourceIdentifier) videoSource}: Encoding with {videoEncoderProfile.EncoderOptions.VideoAvCodecName}, VFR mode, video TimeBase {timeBaseConfig.TimeBase.num}/{timeBaseConfig.TimeBase.den}");
            }

            using var encoder = new VideoFramesEncoder(
                destinationFileName,
                destinationFileFormat,
                _videoFramesForInterval.VideoFramesHelper.SourceFormat,
                timeBaseConfig,
                null,
                null,// frames may have been clipped earlier
                videoEncoderProfile.EncoderOptions,
                _videoEncodingSettingsModel.UseDxFiltering,
                applicationPaths,
                videoSource.ImageSettingsTransforms,
                verboseLogging: false,
                enableThreadManagement: true // MC-1416: Encoder threads hung with 3+ CPE's however (progress), still worth keeping this for even performance
            );

            // Progress is measured in encoded fields: 300 frames with the doubling deinterlace
            // give 600, so field 150 reports 0.25.
            var framesToEncode = encodeVideoFrames.Count * frameFieldCount;

            var progressTransform = progress.CreateTransformProgress((int frameNum) => (double) frameNum / framesToEncode);
            // Each frame is passed as its own Share()d reference, leaving the frames held by
            // _videoFramesForInterval in place.
            await encoder
                .EncodeFramesAsync(encodeVideoFrames.Select(v => v.Share()), timeOffset, progressTransform,
                    cancellationToken).ConfigureAwait(true);
            // Returns the frame count, not the field count, so the FPS figure logged by the caller
            // counts source frames.
            return encodeVideoFrames.Count;
        }

        private string InstanceDescription { get; }

        public async Task<FileInfo> EncodeFramesToFileAsync(
            TimeSpan timeOffset,
            FileInfo destinationFile,
            IProgress<double> progress,
            CancellationToken cancellationToken,
            IApplicationPaths applicationPaths
        )
        {
            // The comparison ignores case: with the MP4 container "clip.MP4" passes, while
            // "clip.mov" throws before any encoding starts.
            var expectedFileExtension = "." + ContainerFormat.ToString().ToLower();
            if (destinationFile.Extension.ToLower() != expectedFileExtension)
            {
                throw new ArgumentException(
                    "Destination file extension does not match video container format"
                );
            }

            try
            {
                var dtStart = DateTime.Now;
                var numFramesEncoded = await EncodeFramesAsync(timeOffset, ContainerFormat, destinationFile, _videoSource, _correctDroppedFrames, progress, applicationPaths, cancellationToken);
                var processingTime = (DateTime.Now - dtStart);
                Log.Video.Info(
                    $"{InstanceDescription} Capture complete, processing time: {processingTime} ({numFramesEncoded / processingTime.TotalSeconds:0.00} FPS)"
                );
                return destinationFile;
            }
            catch (OperationCanceledException)
            {
                // Only cancellation removes the partial file; other exceptions propagate and leave
                // whatever was written.
                try
                {
                    if (File.Exists(destinationFile.FullName))
                    {
                        destinationFile.Delete();
                        Log.Video.Debug($"{InstanceDescription} Deleted aborted file capture: {destinationFile}");
                    }
                }
                catch
                {
                    // A failed delete is only logged, so the original cancellation is still
                    // rethrown below instead of the delete error.
                    Log.Video.Error($"{InstanceDescription} After aborting capture, could not delete file: {destinationFile}");
                }

                throw;
            }
        }
    }
}
