/*
 * Runs ffmpeg as a progress job, feeding every output line to a parser that takes the frame number
 * from ffmpeg's status lines and reports it as progress. The job ends when the process exits and
 * fails through CliWrap if the exit code is not zero.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using CliWrap;
using MelraLin.Job.BaseJob;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;

namespace MelraLin.Video.FFmpeg;

public sealed class FFmpegProcessEncodingJob : BaseProgressJob<int>
{
    /// <summary>
    /// A fixed culture keeps frame-number parsing independent of the machine's regional settings.
    /// </summary>
    private static readonly CultureInfo Culture = new CultureInfo("en-us");
    private readonly string _arguments;
    private readonly System.IO.FileInfo _ffmpegPath;

    public FFmpegProcessEncodingJob(System.IO.FileInfo ffmpegPath, string arguments, IProgress<int> progress, CancellationToken cancellationToken = default) 
        : base(progress, cancellationToken)
    {
        _ffmpegPath = ffmpegPath ?? throw new ArgumentNullException(nameof(ffmpegPath));
        
        // Checked first because DoWork uses this directory as the working directory.
        if (_ffmpegPath.Directory == null)
        {
            throw new System.IO.DirectoryNotFoundException("FFmpeg directory does not exist")
                .AddData(_ffmpegPath.FullName, nameof(_ffmpegPath) + ".FullName");
        }
        _ffmpegPath.AssertExists();
        _arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
    }


    protected override async Task<object> DoWork(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Log.Video.Info("Starting ffmpeg.exe with arguments: " + _arguments);

        // Both streams go to the same handler because ffmpeg writes its status lines to standard
        // error. Each line triggers a report, and lines without a frame count report 0.
        await Cli.Wrap(_ffmpegPath.FullName)
                 .WithArguments(_arguments)
                 .WithValidation(CommandResultValidation.ZeroExitCode)
                 .WithWorkingDirectory(_ffmpegPath.Directory!.FullName)
                 .WithStandardOutputPipe(PipeTarget.ToDelegate(HandleOutput))
                 .WithStandardErrorPipe(PipeTarget.ToDelegate(HandleOutput))
                 .ExecuteAsync(cancellationToken);

        // No result value is produced; completion without an exception is the outcome.
        return null;
    }

    private void HandleOutput(string stdOut)
    {
        var progress = ParseEncodingOutputFrame(stdOut);
        ReportProgress(progress);
    }

    /// <summary>
    /// Example: for "frame= 13970 fps=91 ...", the scan starts after "frame=", skips the space,
    /// collects "13970" and returns 13970.
    /// </summary>
    private static int ParseEncodingOutputFrame(string data)
    {
        // FFmpeg command line progress messages look like the following. This code extracts the frame
        // number from the output:
        // frame=13970 fps=91 q=29.0 size=  414464kB time=00:08:01.49 bitrate=7054.0kbits/s speed=3.13x    
        //

        if (string.IsNullOrWhiteSpace(data))
        {
            return 0;
        }        
        
        // find the frame=xxxxx section of the string

        var frameIndex = data.IndexOf("frame=", StringComparison.Ordinal);
        if (frameIndex == -1)
        {
            return 0;
        }

        // move past the "frame=" portion

        var index = frameIndex + "frame=".Length;
        
        // move past any white space
        
        for (; index < data.Length && char.IsWhiteSpace(data[index]); index++) {}
        
        frameIndex = index;
        
        for (; index < data.Length && char.IsDigit(data[index]); index++) {}

        // Also covers "frame=" sitting at the very end of the line.
        if (frameIndex == index)
        {
            // no digits found
            return 0;
        }

        // A digit run too large for int fails TryParse and yields 0 instead of throwing.
        return int.TryParse(data[frameIndex..index], Culture, out int frame) ? frame : 0;
    }
}
