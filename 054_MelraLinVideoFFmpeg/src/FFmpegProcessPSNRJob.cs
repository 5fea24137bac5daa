/*
 * Runs an external ffmpeg executable that compares a video with a reference using the psnr and
 * ssim filters. It collects every non-blank output line and turns them into an FFmpegPSNR when the
 * process ends. The command line is built once in the constructor. DoWork launches the process,
 * and each output line also feeds a frame count to progress reporting.
 */
using System.Globalization;
using MelraLin.Job.BaseJob;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using CliWrap;

namespace MelraLin.Video.FFmpeg;

public sealed class FFmpegProcessPSNRJob : BaseProgressJob<int, FFmpegPSNR>
{
    private static readonly CultureInfo Culture = new CultureInfo("en-us");
    private readonly FileInfo _ffmpegPath;
    private readonly string _arguments;

    public FFmpegProcessPSNRJob(FileInfo ffmpegPath, FileInfo videoFile, FileInfo videoFileReference, IProgress<int> progress, CancellationToken cancellationToken = default)
        : base(progress, cancellationToken)
    {
        _ffmpegPath = ffmpegPath ?? throw new ArgumentNullException(nameof(ffmpegPath));
        // A path with no directory is rejected because DoWork uses that directory as the process's
        // working directory.
        if (_ffmpegPath.Directory == null)
        {
            throw new DirectoryNotFoundException("FFmpeg directory does not exist")
                .AddData(_ffmpegPath.FullName, nameof(_ffmpegPath.FullName));
        }
        _ffmpegPath.AssertExists();
        // setpts=N restamps both inputs with their frame index so frames pair by position. split
        // feeds each stream to both psnr and ssim, and -f null - discards the compared output.
        _arguments = $"-hide_banner " +
                     $"-i \"{videoFile.FullName}\" " +
                     $"-i \"{videoFileReference.FullName}\" " +
                     "-filter_complex \"[0:v]setpts=N[out0];[1:v]setpts=N[out1];" +
                     "[out0]split[out0_0][out0_1];[out1]split[out1_0][out1_1];" +
                     "[out0_0][out1_0]psnr;[out0_1][out1_1]ssim\" -f null -";
    }

    protected override async Task<FFmpegPSNR> DoWork(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Log.Video.Info($"Starting ffmpeg.exe with arguments: {_arguments}");

        var outList = new List<string>();
        _ = await Cli.Wrap(_ffmpegPath.FullName)
            .WithArguments(_arguments)
            .WithValidation(CommandResultValidation.ZeroExitCode)
            .WithWorkingDirectory(_ffmpegPath.Directory!.FullName)
            .WithStandardOutputPipe(PipeTarget.ToDelegate((stdOut) => HandleOutput(stdOut, outList)))
            .WithStandardErrorPipe(PipeTarget.ToDelegate((stdErr) => HandleOutput(stdErr, outList)))
            .ExecuteAsync(cancellationToken);
        return new FFmpegPSNR(outList);
    }

    private void HandleOutput(string output, List<string> outList)
    {
        if (!string.IsNullOrWhiteSpace(output))
        {
            outList.Add(output);
        }
        // Every line triggers a report, and lines without a frame= count report 0.
        var frame = ParseEncodingOutputFrame(output);
        ReportProgress(frame);
    }

    /// <summary>
    /// Example: "frame=  120 fps=30" skips the spaces after the token and reads digits up to the
    /// next non-digit, giving 120. A missing token, no digits, or a number too large for int gives
    /// 0.
    /// </summary>
    private static int ParseEncodingOutputFrame(string data)
    {
        if (string.IsNullOrWhiteSpace(data))
        {
            return 0;
        }
        var idx = data.IndexOf("frame=", StringComparison.Ordinal);
        if (idx == -1)
        {
            return 0;
        }
        const string token = "frame=";
        var start = idx + token.Length;
        // Skip potential whitespace after '='
        var i = start;
        while (i < data.Length && char.IsWhiteSpace(data[i]))
        {
            i++;
        }
        start = i;
        while (i < data.Length && char.IsDigit(data[i]))
        {
            i++;
        }
        if (start == i)
        {
            return 0;
        }
        if (int.TryParse(data[start..i], NumberStyles.Integer, Culture, out var frame))
        {
            return frame;
        }
        return 0;
    }
} // EOC
