/*
 * Holds the ffprobe location and creates FFmpegProbeJob instances for it, either with arguments
 * built from a file and flags or with a caller's raw argument string.
 */
using System.IO;
using System.Reflection;
using System.Threading;
using MelraLin.Utils.Extensions;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.FFmpeg.Utils;

namespace MelraLin.Video.FFmpeg;

public sealed class FFmpegProbeService
{
    private readonly FileInfo _ffprobePath;

    public FFmpegProbeService(FileInfo ffprobePath = null)
    {
        // Without a given path, ffprobe.exe is looked for in the directory of the executing
        // assembly.
        _ffprobePath = ffprobePath ?? new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, "ffprobe.exe"));
        _ffprobePath.AssertExists();
    }
    
    public FFmpegProbeJob CreateProbeJob(FileInfo file, bool showFrames = false, bool countFrames = false,
        CancellationToken cancellationToken = default)
    {
        return new FFmpegProbeJob(_ffprobePath, FFProbeHelper.GenerateFFProbeParameters(file, showFrames, countFrames), cancellationToken);
    }
    
    public FFmpegProbeJob CreateProbeJob(string arguments,
        CancellationToken cancellationToken = default)
    {
        return new FFmpegProbeJob(_ffprobePath, arguments, cancellationToken);
    }
    
    
    
    /// <summary>
    /// Built with the default path when the class is first used, so that lookup and its
    /// AssertExists check happen at type initialisation.
    /// </summary>
    public static FFmpegProbeService Default = new FFmpegProbeService();
}
