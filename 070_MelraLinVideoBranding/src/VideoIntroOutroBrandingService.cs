/*
 * Creates branding jobs and renders the intro and outro animation clips they need. The service
 * keeps the temp directory, delete helper and encoder factory and hands them to each
 * VideoIntroOutroBrandingJob. Each WpfAnimationJob renders one WPF storyboard losslessly to a temp
 * clip, then adds a silent audio track and writes the result to a cache file in the animation's
 * output directory. The cache file name contains a hash built from the animation definition and
 * the video resolution. A non-empty file at that path is reused without rendering again.
 */
using System.Globalization;
using MelraLin.Job.BaseJob;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Branding.GUIRenderer;
using MelraLin.Video.Core;
using MelraLin.Video.Encoding;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MelraLin.Video.FFmpeg.Utils;
using MotionCatalyst.Logging;
using static System.FormattableString;
using Path = System.IO.Path;

namespace MelraLin.Video.Branding;

public sealed class VideoIntroOutroBrandingService
{
    private readonly DirectoryInfo _tempPath;
    private readonly IFileDeleteHelper _fileDeleteHelper;
    private readonly VideoFramesEncoderFactory _videoFramesEncoderFactory;

    public VideoIntroOutroBrandingService(
        DirectoryInfo tempPath,
        IFileDeleteHelper fileDeleteHelper,
        VideoFramesEncoderFactory videoFramesEncoderFactory)
    {
        // The factory is checked here because the job constructor does not check it.
        ArgumentNullException.ThrowIfNull(videoFramesEncoderFactory);
        _tempPath = tempPath ?? throw new ArgumentNullException(nameof(tempPath));
        _fileDeleteHelper = fileDeleteHelper ?? throw new ArgumentNullException(nameof(fileDeleteHelper));
        _videoFramesEncoderFactory = videoFramesEncoderFactory;
    }

    public VideoIntroOutroBrandingJob CreateVideoBrandingJob(
        FileInfo mainVideoFilePath,
        FileInfo outputVideoFilePath,
        ILessonAnimationDef introDef,
        ILessonAnimationDef outroDef,
        Size maxSize,
        IProgress<double> progress,
        string videoCodecName,
        CancellationToken cancellationToken = default)
    {
        return new VideoIntroOutroBrandingJob(_tempPath, _fileDeleteHelper, mainVideoFilePath, outputVideoFilePath, introDef, outroDef, maxSize, progress, _videoFramesEncoderFactory, videoCodecName, cancellationToken);
    }
}

/// <summary>
/// Produces one intro or outro clip whose size and frame rate match the main video, so the clips
/// can be joined.
/// </summary>
internal sealed class WpfAnimationJob : BaseProgressJob<double, FileInfo>
{
    private static readonly CultureInfo CultureEnglish = new CultureInfo("en-us");

    private readonly ILessonAnimationDef _animationDef;
    private readonly VideoFileInfo _videoFileInfo;
    private readonly IFileDeleteHelper _fileDeleteHelper;
    private readonly string _videoAnimationFileHashId;
    private readonly FileInfo _clipWithSilentAudio;
    private readonly VideoFramesEncoderFactory _videoFramesEncoderFactory;

    public WpfAnimationJob(
        ILessonAnimationDef animationDef,
        VideoFileInfo videoFileInfo,
        Progress<double> progress,
        IFileDeleteHelper fileDeleteHelper,
        VideoFramesEncoderFactory videoFramesEncoderFactory,
        CancellationToken cancellationToken) : base(progress, cancellationToken)
    {
        _animationDef = animationDef ?? throw new ArgumentNullException(nameof(animationDef));
        _videoFileInfo = videoFileInfo;
        _fileDeleteHelper = fileDeleteHelper;
        _videoFramesEncoderFactory = videoFramesEncoderFactory;
        // Resolution is part of the hash, so the same animation rendered for a different video
        // size gets a different cache file.
        _videoAnimationFileHashId = animationDef.GenerateVideoHashID(_videoFileInfo.Resolution);
        // For prefix "Intro" and storyboard "Main", the path is
        // OutputDirectory/Intro_Main_<hash>.mkv.
        _clipWithSilentAudio = new FileInfo(Path.Combine(_animationDef.OutputDirectory.FullName, $"{_animationDef.FilePrefix}_{_animationDef.Storyboard}_{_videoAnimationFileHashId}.mkv"));
    }

    protected override async Task<FileInfo> DoWork(CancellationToken cancellationToken = default)
    {
        if (HasCachedFile)
        {
            return _clipWithSilentAudio;
        }

        // Removes files left by earlier renders of this storyboard, such as clips for other
        // resolutions, before the new clip is written.
        TryDeleteExistingStoryboardFiles();

        var tmpClipPath = new FileInfo(Path.Combine(_animationDef.TempDirectory.FullName, $"{_animationDef.FilePrefix}_{_animationDef.Storyboard}_{_videoAnimationFileHashId}_TMP.mkv"));
        // FileInfo keeps file state from its first read, so Refresh is needed after the deletions.
        // Without it, Exists could still report a file that is gone.
        _clipWithSilentAudio.Refresh();

        try
        {
            // A lossless profile avoids compressing the animation twice, because the clips are
            // encoded again when joined.
            var renderOptions = new WpfControlVideoRendererJob.RenderOptions
            {
                RenderSize = _videoFileInfo.Resolution,
                VideoOptions = FFEncoderProfile_Lossless.Profile,
                FrameRate = _videoFileInfo.FrameRate,
            };
            
            
            // The view model is passed as a factory, so the renderer creates it when it needs it.
            // The job's Progress is passed through, so render progress fills this storyboard's
            // slot in the caller's collator.
            var clipJob = new WpfControlVideoRendererJobType(_animationDef.WpfControlType, _animationDef.SchedulerFactory, () => _animationDef.CreateVM(), _animationDef.Storyboard, renderOptions, tmpClipPath, _videoFramesEncoderFactory, Progress, cancellationToken);
            await clipJob.Start();

            // Same silent-track command as for the main video: the video is copied as-is, and
            // -shortest cuts the endless silence at the clip's end.
            string silentAudioCommand = Invariant($"-hide_banner -y -i \"{tmpClipPath}\" -f lavfi -i \"aevalsrc=0,aformat=sample_fmts=s16:channel_layouts=stereo\" -shortest -vcodec copy -acodec mp3 \"{_clipWithSilentAudio}\"");
            var job = new FFmpegProcessEncodingService().CreateJob(silentAudioCommand, null, cancellationToken);
            await job.Start();
        }
        catch
        {
            // A partly written clip at the cache path must not be reused as a cached file.
            try
            {
                _clipWithSilentAudio.Delete();
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "Error deleting file: " + _clipWithSilentAudio.FullName);
            }

            throw;
        }
        finally
        {
            // The lossless temp clip is marked for deletion after success and after failure; only
            // the cache file is kept.
            await _fileDeleteHelper.MarkFileForDeletionAsync(tmpClipPath);
        }

        return _clipWithSilentAudio;
    }

    private bool TryDeleteExistingStoryboardFiles()
    {
        try
        {
            // Create makes sure the directory exists before it is listed and does nothing if it is
            // already there.
            _animationDef.OutputDirectory.Create();
            // The pattern matches any file whose name contains the storyboard name anywhere,
            // whatever its prefix or hash.
            var storyboardScreenCaptureVideoFileInfo = _animationDef.OutputDirectory.EnumerateFiles($"*{_animationDef.Storyboard}*").ToList();
            // A file that cannot be deleted is logged and the loop goes on; the result is false if
            // any deletion failed.
            bool cleanedUp = true;
            foreach (FileInfo fileInfo in storyboardScreenCaptureVideoFileInfo)
            {
                try
                {
                    fileInfo.Delete();
                }
                catch (Exception ex)
                {
                    Log.Video.Warn(ex, "Error deleting file: " + fileInfo.FullName);
                    cleanedUp = false;
                }
            }

            return cleanedUp;
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Error cleaning up old cache.");
            return false;
        }
    }

    /// <summary>
    /// The pattern checks Exists before reading Length, so a missing file never has its length
    /// read. Both values are the ones FileInfo cached, so an empty file counts as not cached.
    /// </summary>
    public bool HasCachedFile => _clipWithSilentAudio is {Exists: true, Length: > 0};
}
