/*
 * Reads the width, height, frame rate, duration and rotation of a video by running ffprobe with
 * JSON output and parsing the result. Only the first stream whose codec_type is "video" is read,
 * and any field it lacks stays zero. Duration falls back to the container's "format" duration when
 * the stream gives none or zero. A missing file throws FileNotFoundException before ffprobe runs.
 * A non-zero exit throws through CliWrap's validation, and output that is not valid JSON throws
 * from JsonDocument.Parse.
 */
using System.Globalization;
using System.Text.Json;
using CliWrap;
using CliWrap.Buffered;
using TelnoRen.Model.Interfaces.Services;

namespace TelnoRen.Model.Services;

public sealed class SystemVideoProbeService(string ffprobePath = "ffprobe") : IVideoProbeService
{
    private readonly string _ffprobePath = ffprobePath;

    public async Task<VideoProbeResult> ProbeAsync(FileInfo videoFile, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(videoFile);

        if (!videoFile.Exists)
        {
            throw new FileNotFoundException("Video file not found", videoFile.FullName);
        }

        // "-v error" keeps ffprobe's log output to errors; the JSON is written to standard output.
        var args = new[]
                   {
                       "-v", "error", "-show_format", "-show_streams", "-print_format", "json", "-i", videoFile.FullName,
                   };

        BufferedCommandResult result = await Cli.Wrap(_ffprobePath)
                                                .WithArguments(args)
                                                .WithValidation(CommandResultValidation.ZeroExitCode)
                                                .ExecuteBufferedAsync(ct)
                                                .ConfigureAwait(false);

        // JsonDocument holds pooled buffers, so it is disposed once the values are copied out.
        using var json    = JsonDocument.Parse(result.StandardOutput);
        var       root    = json.RootElement;
        var       width   = 0;
        var       height  = 0;
        double    fps     = 0;
        double    rot     = 0;
        var       dur     = TimeSpan.Zero;

        if (root.TryGetProperty("streams", out JsonElement streams))
        {
            foreach (JsonElement stream in streams.EnumerateArray())
            {
                if (stream.TryGetProperty("codec_type", out JsonElement codecType) && codecType.GetString() == "video")
                {
                    if (stream.TryGetProperty("width", out JsonElement w))
                    {
                        // GetInt32 throws if the value is not a JSON number that fits in an int.
                        width = w.GetInt32();
                    }

                    if (stream.TryGetProperty("height", out JsonElement h))
                    {
                        height = h.GetInt32();
                    }

                    // r_frame_rate is a rational string such as "30000/1001", which ParseRational
                    // turns into about 29.97.
                    if (stream.TryGetProperty("r_frame_rate", out JsonElement rf))
                    {
                        fps = ParseRational(rf.GetString());
                    }

                    // Durations are JSON strings and are parsed with the invariant culture.
                    // GetString throws if the element is neither a string nor null.
                    if (stream.TryGetProperty("duration", out JsonElement durEl) && double.TryParse(durEl.GetString(), CultureInfo.InvariantCulture, out double secs))
                    {
                        dur = TimeSpan.FromSeconds(secs);
                    }

                    // Rotation is read only from a "rotate" tag on the stream.
                    if (stream.TryGetProperty("tags", out JsonElement tags) && tags.TryGetProperty("rotate", out JsonElement rot1) && double.TryParse(rot1.GetString(), CultureInfo.InvariantCulture, out double rd))
                    {
                        rot = rd;
                    }

                    // Stopping here keeps later video streams from overwriting the first one's
                    // values.
                    break; // first video stream
                }
            }
        }

        // The fallback also runs when the stream reported a duration of exactly zero.
        if (dur == TimeSpan.Zero && root.TryGetProperty("format", out JsonElement format) && format.TryGetProperty("duration", out JsonElement durFmt) && double.TryParse(durFmt.GetString(), CultureInfo.InvariantCulture, out double secFmt))
        {
            dur = TimeSpan.FromSeconds(secFmt);
        }

        return new VideoProbeResult
        {
            Width     = width,
            Height    = height,
            Duration  = dur,
            FrameRate = fps,
            Rotation  = rot,
        };
    }

    /// <summary>
    /// Worked cases: "25/1" gives 25 and "30000/1001" gives about 29.97. "0/0" has a zero
    /// denominator and then fails the plain parse, so it gives 0. "25" gives 25. Null or blank
    /// input gives 0.
    /// </summary>
    private static double ParseRational(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return 0;
        }

        var parts = value.Split('/');

        return parts.Length == 2 && double.TryParse(parts[0], CultureInfo.InvariantCulture, out double num) && double.TryParse(parts[1], CultureInfo.InvariantCulture, out double den) && den != 0
            ? num / den
            : double.TryParse(value, CultureInfo.InvariantCulture, out double v)
                ? v
                : 0;
    }
}
