/*
 * Runs ffprobe once as a job, buffering its whole output and turning standard output into a
 * VideoInfo through FFProbeHelper.ParseOutput.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CliWrap;
using CliWrap.Buffered;
using MelraLin.Job.BaseJob;
using MelraLin.Utils.Extensions;
using MelraLin.Video.FFmpeg.Utils;
using MotionCatalyst.Logging;

namespace MelraLin.Video.FFmpeg;

public sealed class FFmpegProbeJob : BaseJob<VideoInfo>
{
    private readonly string _arguments;
    private readonly System.IO.FileInfo _ffprobePath;

    public FFmpegProbeJob(System.IO.FileInfo ffprobePath, string arguments, CancellationToken cancellationToken = default)
        : base(cancellationToken)
    {
        _ffprobePath = ffprobePath ?? throw new ArgumentNullException(nameof(ffprobePath));
        _arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
 
        // The file must exist when the job is created, so a bad path fails at construction rather
        // than when the job runs.
        if (!ffprobePath.Exists)
        {
            throw new System.IO.FileNotFoundException("ffprobe not found", _ffprobePath.FullName);
        }
    }


    protected override async Task<VideoInfo> DoWork(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Log.Video.Info("Starting ffprobe.exe with arguments: " + _arguments);

        // A nonzero exit code makes CliWrap's validation throw instead of returning a result. The
        // process runs in ffprobe's own directory and is cancelled through the token.
        var result = await Cli.Wrap(_ffprobePath.FullName)
                              .WithArguments(_arguments)
                              .WithValidation(CommandResultValidation.ZeroExitCode)
                              .WithWorkingDirectory(_ffprobePath.Directory!.FullName)
                              .ExecuteBufferedAsync(cancellationToken);

        // Text on standard error is only logged as a warning; it does not fail the probe.
        if (!result.StandardError.IsNullOrWhiteSpace())
        {
            Log.Video.Warn($"Error output from process: [{result.StandardError}]");
        }

        return FFProbeHelper.ParseOutput(result.StandardOutput);
    }
}
