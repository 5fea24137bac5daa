/*
 * Holds the ffmpeg executable location, defaulting to ffmpeg.exe beside the executing assembly,
 * and creates one FFmpegProcessEncodingJob per argument string with the caller's progress sink.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using MelraLin.Utils.Extensions;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Utils;

namespace MelraLin.Video.FFmpeg;

public sealed class FFmpegProcessEncodingService
{
    private readonly FileInfo _ffmpegPath;

    public FFmpegProcessEncodingService(FileInfo ffmpegPath = null)
    {
        _ffmpegPath = ffmpegPath ?? new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, "ffmpeg.exe"));
        // Checked once here; each job checks the path again when it is created.
        _ffmpegPath.AssertExists();
    }
    
    public FFmpegProcessEncodingJob CreateJob(string arguments, 
        IProgress<int> progress, 
        CancellationToken cancellationToken = default)
    {
        return new FFmpegProcessEncodingJob(_ffmpegPath, arguments, progress, cancellationToken);
    }

}
