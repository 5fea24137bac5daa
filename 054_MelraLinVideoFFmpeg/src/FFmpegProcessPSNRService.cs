/*
 * Locates an ffmpeg executable, by default ffmpeg.exe beside the running assembly, checks that it
 * exists, and creates comparison jobs for it. CalculatePSNR runs one such job to completion.
 */
using MelraLin.Utils.Extensions;

namespace MelraLin.Video.FFmpeg;

public sealed class FFmpegProcessPSNRService
{
    private readonly FileInfo _ffmpegPath;

    public FFmpegProcessPSNRService(FileInfo? ffmpegPath = null)
    {
        _ffmpegPath = ffmpegPath ?? new FileInfo(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!, "ffmpeg.exe"));
        _ffmpegPath.AssertExists();
    }

    public FFmpegProcessPSNRJob CreateJob(FileInfo videoFile, FileInfo videoFileRef, IProgress<int> progress, CancellationToken cancellationToken = default)
    {
        return new FFmpegProcessPSNRJob(_ffmpegPath, videoFile, videoFileRef, progress, cancellationToken);
    }

    public static async Task<FFmpegPSNR> CalculatePSNR(FileInfo refVideo, FileInfo video)
    {
        var r = new FFmpegProcessPSNRService();
        // The compared video goes first and the reference second, and no progress sink is given.
        var job = r.CreateJob(video, refVideo, null!);
        var psnr = await job.Start();
        return psnr;
    }
} // EOC
