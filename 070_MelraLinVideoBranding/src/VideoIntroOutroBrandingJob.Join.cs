using System.Globalization;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Utils;
using static System.FormattableString;

namespace MelraLin.Video.Branding;

public sealed partial class VideoIntroOutroBrandingJob
{
    /// <summary>
    /// Joins intro, main video and outro into <see cref="_joinedVideoFile"/> with one ffmpeg run: each part's
    /// first video stream and its audio (the clips' silent track, the main video's stream at its
    /// AudioStreamIndex) are brought to the main video's frame rate, square pixels and one audio format,
    /// concatenated, scaled down to fit <see cref="_maxVideoSize"/> (never up, even dimensions) and encoded
    /// with <see cref="_videoCodecName"/> and AAC. Progress is the encoded frame count over the frames of the
    /// three parts.
    /// </summary>
    private async Task JoinVideoClipsAsync(FileInfo introFile, VideoFileInfo mainVideo, FileInfo outroFile,
        VideoInfo introVideoInfo, VideoInfo outroVideoInfo, IProgress<double> progress, CancellationToken cancellationToken)
    {
        var frameRate = mainVideo.FrameRate.ToString("0.###", CultureInfo.InvariantCulture);
        var mainAudio = mainVideo.AudioStreamIndex ?? 1;

        string Part(int input, string audioSelector, int index) =>
            Invariant($"[{input}:v:0]fps={frameRate},setsar=1,format=yuv420p[v{index}];[{input}:{audioSelector}]aresample=48000,aformat=sample_fmts=fltp:channel_layouts=stereo[a{index}];");

        var filter = Part(0, "a:0", 0) + Part(1, mainAudio.ToString(CultureInfo.InvariantCulture), 1) + Part(2, "a:0", 2)
                     + "[v0][a0][v1][a1][v2][a2]concat=n=3:v=1:a=1[vc][ac];"
                     + Invariant($"[vc]scale=w='min(iw,{_maxVideoSize.Width})':h='min(ih,{_maxVideoSize.Height})':force_original_aspect_ratio=decrease,scale=trunc(iw/2)*2:trunc(ih/2)*2[vout]");

        var arguments = Invariant($"-hide_banner -y -i \"{introFile.FullName}\" -i \"{mainVideo.File.FullName}\" -i \"{outroFile.FullName}\" -filter_complex \"{filter}\" -map \"[vout]\" -map \"[ac]\" -c:v {_videoCodecName} -c:a aac \"{_joinedVideoFile.FullName}\"");

        var totalSeconds = introVideoInfo.Format.Duration.TotalSeconds + mainVideo.Duration.TotalSeconds + outroVideoInfo.Format.Duration.TotalSeconds;
        var totalFrames = Math.Max(1.0, totalSeconds * mainVideo.FrameRate);
        var frameProgress = new Progress<int>(frame => progress?.Report(Math.Min(1.0, frame / totalFrames)));

        cancellationToken.ThrowIfCancellationRequested();
        FFmpegProcessEncodingJob job = _ffmpegProcessEncodingService.CreateJob(arguments, frameProgress, cancellationToken);
        await job.Start();

        _joinedVideoFile.Refresh();
        progress?.Report(1.0);
    }
}
