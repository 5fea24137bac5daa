/*
 * Adds an intro and an outro animation around a screen-capture video. DoWork first probes the main
 * video for resolution, frame rate and audio; a copy with a silent track is made when it has no
 * audio. It then renders the intro and outro clips in parallel at that resolution and frame rate,
 * probes both clips, and passes everything to JoinVideoClipsAsync. Progress from up to three
 * sub-jobs goes through one collator into the job's own progress. A temporary silent-audio copy of
 * the main video is marked for deletion at the end, even after a failure.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Windows;
using MelraLin.Job.BaseJob;
using MelraLin.Job.CompositeJob;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Branding.GUIRenderer;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Encoding;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MelraLin.Video.FFmpeg.Utils;
using MotionCatalyst.Logging;
using static System.FormattableString;
using static MelraLin.Utils.MathHelper;
using Path = System.IO.Path;
using Size = MelraLin.Utils.Types.Size;

namespace MelraLin.Video.Branding;

public sealed partial class VideoIntroOutroBrandingJob : BaseProgressJob<double>
{
    /// <summary>
    /// Fixed culture for formatting FFmpeg command lines, so the machine's regional settings do not
    /// change the text.
    /// </summary>
    private static readonly CultureInfo CultureEnglish = new CultureInfo("en-us");

    private readonly FFmpegProcessEncodingService _ffmpegProcessEncodingService;
    private readonly IFileDeleteHelper _fileDeleteHelper;
    private readonly FileInfo _joinedVideoFile;
    private readonly ILessonAnimationDef _introAnimationDef;
    private readonly ILessonAnimationDef _outroAnimationDef;
    private readonly Size _maxVideoSize;
    private readonly DirectoryInfo _tempDirectoryInfo;
    private readonly FileInfo _mainVideoFile;
    private readonly FFmpegProbeService _probeService;
    private readonly string _videoCodecName;
    private readonly VideoFramesEncoderFactory _videoFramesEncoderFactory;

    public VideoIntroOutroBrandingJob(DirectoryInfo tempDirectoryInfo,
        IFileDeleteHelper fileDeleteHelper,
        FileInfo mainVideoFile,
        FileInfo joinedVideoFile,
        ILessonAnimationDef introAnimationDef,
        ILessonAnimationDef outroAnimationDef,
        Size maxVideoSize,
        IProgress<double> progress,
        VideoFramesEncoderFactory videoFramesEncoderFactory,
        string videoCodecName,
        CancellationToken cancellationToken) : base(progress, cancellationToken)
    {
        // Every reference argument is null-checked except the encoder factory, which the creating
        // service checks instead.
        _tempDirectoryInfo = tempDirectoryInfo ?? throw new ArgumentNullException(nameof(tempDirectoryInfo));
        _mainVideoFile = mainVideoFile ?? throw new ArgumentNullException(nameof(mainVideoFile));
        _joinedVideoFile = joinedVideoFile ?? throw new ArgumentNullException(nameof(joinedVideoFile));
        _introAnimationDef = introAnimationDef ?? throw new ArgumentNullException(nameof(introAnimationDef));
        _outroAnimationDef = outroAnimationDef ?? throw new ArgumentNullException(nameof(outroAnimationDef));
        _maxVideoSize = maxVideoSize;
        _videoFramesEncoderFactory = videoFramesEncoderFactory;
        _videoCodecName = videoCodecName ?? throw new ArgumentNullException(nameof(videoCodecName));
        _fileDeleteHelper = fileDeleteHelper ?? throw new ArgumentNullException(nameof(fileDeleteHelper));
        _probeService = new FFmpegProbeService();
        _ffmpegProcessEncodingService = new FFmpegProcessEncodingService();
    }

    protected override async Task<object> DoWork(CancellationToken cancellationToken = default)
    {
        // Checked before any probing so a missing input fails with a clear message rather than an
        // FFmpeg error.
        if (!File.Exists(_mainVideoFile.FullName))
        {
            throw new FileNotFoundException(_mainVideoFile.FullName + " not found");
        }

        cancellationToken.ThrowIfCancellationRequested();
        VideoFileInfo videoFileInfo = default;

        try
        {
            //
            // Process main video
            //
            int jobs = 3;
            // The lambda captures the local jobs, not its value, so the decrements below still
            // change the divisor. With both animations cached, jobs is 1 and the overall progress
            // is the encode progress alone.
            var jobProgressCollator = new JobProgressCollator<double, double>(Progress, l => l.Values.Sum() / jobs, Max);

            //
            // Probe the main video file to gather resolution and framerate
            //
            videoFileInfo = await ProcessMainVideoFileAsync(cancellationToken);

            //
            // Create the Wpf progress jobs
            //
            cancellationToken.ThrowIfCancellationRequested();
            var introFileJob = new WpfAnimationJob(_introAnimationDef, videoFileInfo, jobProgressCollator.CreateProgress(_introAnimationDef.Storyboard), _fileDeleteHelper, _videoFramesEncoderFactory, cancellationToken);
            // HasCachedFile is read before Start, so a clip that will be reused is not counted as
            // a job whose progress is averaged.
            if (introFileJob.HasCachedFile) jobs--;

            var outroFileJob = new WpfAnimationJob(_outroAnimationDef, videoFileInfo, jobProgressCollator.CreateProgress(_outroAnimationDef.Storyboard), _fileDeleteHelper, _videoFramesEncoderFactory, cancellationToken);
            if (outroFileJob.HasCachedFile) jobs--;

            // Both renders run at the same time; results come back in array order, so index 0 is
            // the intro and index 1 is the outro.
            Task<FileInfo>[] jobTasks = [introFileJob.Start(), outroFileJob.Start()];

            FileInfo[] results = await Task.WhenAll(jobTasks);

            FileInfo introFileResults = results[0];
            FileInfo outroFileResults = results[1];

            //
            // Probe both clips
            // 
            FFmpegProbeJob introProbeJob = _probeService.CreateProbeJob(introFileResults, false, false, cancellationToken);
            FFmpegProbeJob outroProbeJob = _probeService.CreateProbeJob(outroFileResults, false, false, cancellationToken);

            Task<VideoInfo>[] probeTasks = [introProbeJob.Start(), outroProbeJob.Start()];
            VideoInfo[] videoInfoResults = await Task.WhenAll(probeTasks);
            VideoInfo introVideoInfo = videoInfoResults[0];
            VideoInfo outroVideoInfo = videoInfoResults[1];

            //
            // Join three clips together
            // 
            cancellationToken.ThrowIfCancellationRequested();

            // The collator key "Encode" gives the join step its own progress slot, next to the two
            // storyboard keys.
            Progress<double> joinClipsProgress = jobProgressCollator.CreateProgress("Encode");
            await JoinVideoClipsAsync(introFileResults, videoFileInfo, outroFileResults, introVideoInfo, outroVideoInfo, joinClipsProgress, cancellationToken);
        }
        finally
        {
            // Only a copy made by GenerateVideoWithSilentAudioAsync is flagged as temporary; the
            // caller's main video file is never marked for deletion.
            if (videoFileInfo.IsTempFile)
                await _fileDeleteHelper.MarkFileForDeletionAsync(videoFileInfo.File);
        }

        // The job has no return value; callers get null.
        return null;
    }

    /// <summary>
    /// Gives a video a silent stereo track without re-encoding the picture, so it can be joined
    /// with the intro and outro clips, which carry the same kind of track.
    /// </summary>
    private async Task<FileInfo> GenerateVideoWithSilentAudioAsync(FileInfo screenCaptureVideoFile, CancellationToken cancellationToken = default)
    {
        // Output goes to the temp directory as the input name plus "_A", keeping the extension:
        // capture.mp4 becomes capture_A.mp4.
        var mainClipPath = new FileInfo(Path.Combine(_tempDirectoryInfo.FullName, $"{screenCaptureVideoFile.NameWithoutExtension()}_A{screenCaptureVideoFile.Extension}"));

        cancellationToken.ThrowIfCancellationRequested();
        // The second input is an endless silent source, so -shortest ends the output with the
        // video. -vcodec copy keeps the video stream untouched, and the silence is encoded as MP3.
        string param = string.Format(CultureEnglish, "-hide_banner -y -i \"{0}\" -f lavfi -i \"aevalsrc=0,aformat=sample_fmts=s16:channel_layouts=stereo\" -shortest -vcodec copy -acodec mp3 \"{1}\"",
            screenCaptureVideoFile.FullName,
            mainClipPath);

        FFmpegProcessEncodingJob job = _ffmpegProcessEncodingService.CreateJob(param, null, cancellationToken);
        await job.Start();

        // Refresh makes the returned FileInfo report the state of the file FFmpeg just wrote, not
        // a state cached earlier.
        mainClipPath.Refresh();
        return mainClipPath;
    }

    private async Task<VideoFileInfo> ProcessMainVideoFileAsync(CancellationToken cancellationToken)
    {
        AvStream videoAvStream;
        Size resolution;
        VideoInfo videoMetadata = await _probeService.CreateProbeJob(_mainVideoFile, false, false, cancellationToken).Start();
        // Only the first video stream is used; its size and frame rate also set the rendered intro
        // and outro.
        videoAvStream = videoMetadata.Streams.FirstOrDefault(l => l.Type == CodecType.Video);
        if (videoAvStream == null)
        {
            throw new FileLoadException("Video file has no video stream", _mainVideoFile.FullName);
        }

        resolution = new Size(videoAvStream.Width, videoAvStream.Height);
        double frameRate;
        if (videoAvStream.IsVariableFrameRate)
        {
            // A variable-rate stream has no single rate to copy, so a fixed 7 fps is used instead.
            Log.Collect.Warn($"Frame rate of video stream is variable ({videoAvStream.FrameRate}) using default of 7");
            frameRate = 7;
        }
        else
        {
            frameRate = (double) videoAvStream.FrameRate;
        }
        // The clamp keeps the rate in 1 to 60: a 120 fps capture is treated as 60, and 0.5 fps as
        // 1.
        frameRate = frameRate.Clamp(1, 60);

        if (!videoMetadata.Streams.Any(l => l.Type == CodecType.Audio))
        {
            FileInfo clipWithSilentAudio = await GenerateVideoWithSilentAudioAsync(_mainVideoFile, cancellationToken);

            return new VideoFileInfo
            {
                File = clipWithSilentAudio,
                IsTempFile = true,
                AudioStreamIndex = 1,
                FrameRate = frameRate,
                Duration = videoAvStream.Duration,
                Resolution = resolution
            };
        }

        // Here the index is the audio stream's position among all probed streams of the original
        // file.
        int audioIndex = videoMetadata.Streams.FindIndex(s => s.Type == CodecType.Audio);
        return new VideoFileInfo
        {
            File = _mainVideoFile,
            IsTempFile = false,
            AudioStreamIndex = audioIndex,
            FrameRate = frameRate,
            Duration = videoAvStream.Duration,
            Resolution = resolution
        };
    }
}
