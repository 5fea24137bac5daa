using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TelnoRen.Model.Interfaces;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using TelnoRen.Services.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Video.Capture;

namespace TelnoRen.Video
{
    /// <summary>
    /// Builds an encoder for a set of captured frames and writes them to a new file in the temp
    /// directory.
    /// </summary>
    public static class VideoEncoderService
    {
        /// <summary>
        /// Attempts to encode the given video frames into a usable video file
        /// </summary>
        /// <param name="videoFrames">The video frames.</param>
        /// <param name="timeOffset">
        ///     Usually video frames and body tracking just don't start at the same time. Adjust for this.
        /// </param>
        /// <param name="tempDirectory">Where should be files be written out to temporarily</param>
        /// <param name="progress">Use this to give progress back</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The file generated</returns>
        public static Task<FileInfo> EncodeToFilesAsync(
            IVideoFramesForInterval videoFrames,
            TimeSpan timeOffset,
            DirectoryInfo tempDirectory,
            IVideoEncodingSettingsModel videoEncodingSettingsModel,
            IProgress<double> progress,
            IApplicationPaths applicationPaths,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (videoFrames == null)
                throw new ArgumentNullException("videoFrames");
            if (tempDirectory == null)
                throw new ArgumentNullException("tempDirectory");

            // Progress starts at 0 before any encoding work so listeners show a starting value at
            // once.
            if (progress != null)
                progress.Report(0);

            return CreateEncodeFramesTaskAsync(
                videoFrames,
                timeOffset,
                progress,
                tempDirectory,
                videoEncodingSettingsModel,
                applicationPaths, 
                cancellationToken);
        }

        private static Task<FileInfo> CreateEncodeFramesTaskAsync(
            IVideoFramesForInterval videoFrames,
            TimeSpan timeOffset,
            IProgress<double> progress,
            DirectoryInfo tempDirectory,
            IVideoEncodingSettingsModel videoEncodingSettingsModel,
            IApplicationPaths applicationPaths,
            CancellationToken ct)
        {
            if (videoFrames == null)
                throw new ArgumentNullException("videoFrames");

            // Ensure unique file in output directory
            var filename = Path.GetRandomFileName();
            // A random file name with the container's extension avoids clashing with other files
            // in the temp directory; the extension comes from the encoder's container format in
            // lower case.
            filename = Path.ChangeExtension(filename, VideoCaptureFileEncoder.ContainerFormat.ToString().ToLower());
            var outputFile = new FileInfo(Path.Combine(tempDirectory.FullName, filename));

            // These checks run after the path is built; tempDirectory is already checked by the
            // public entry, but a null settings model fails only here.
            if (tempDirectory == null)
                throw new ArgumentNullException("tempDirectory");
            if (videoEncodingSettingsModel == null)
                throw new ArgumentNullException("videoEncodingSettingsModel");

            var videoCaptureFileEncoder = new VideoCaptureFileEncoder(
                                                      videoFrames,
                                                      videoFrames.VideoSource,
                                                      videoEncodingSettingsModel);

            // The returned task does the encoding; the output file path is fixed before it starts.
            return videoCaptureFileEncoder.EncodeFramesToFileAsync(
                        timeOffset,
                        outputFile,
                        progress,
                        ct,
                        applicationPaths);
        }
    }
}
