using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MelraLin.Utils.Types;
using MelraLin.Video.Utilities;
using MotionCatalyst.Logging;
using Newtonsoft.Json;

namespace MelraLin.Video.FFmpeg.Utils
{
    /// <summary>
    /// FFPROBE output JSON objects.
    /// </summary>
    sealed class FFProbeInfo
    {
        /// <summary>
        /// List of available frames.
        /// </summary>
        public List<FFProbeFrame> frames { get; set; }

        /// <summary>
        /// List of streams from FFPROBE output.
        /// </summary>
        public List<FFProbeStream> Streams { get; set; }

        /// <summary>
        /// Format object from FFPROBE output.
        /// </summary>
        public FFProbeFormat Format { get; set; }
    }

    /// <summary>
    /// Parses FFMPEG output to read file information.
    /// </summary>
    public static class FFProbeHelper
    {
        /// <summary>
        /// Generates execution context arguments to be used by FFPROBE
        /// in order to read the specified video file.
        /// </summary>
        /// <param name="videoFile">File to be read with FFPROBE.</param>
        /// <param name="showFrames">Show information for frames.</param>
        /// <param name="countFrames">Count frames.</param>
        /// <returns>FFPROBE parameters to read video information.</returns>
        public static string GenerateFFProbeParameters(FileInfo videoFile, bool showFrames = false, bool countFrames = false)
        {
            // The file is checked before any arguments are built, so a missing path fails here
            // instead of inside the external prober.
            if (File.Exists(videoFile.FullName) == false)
            {
                throw new FileNotFoundException(videoFile.FullName);
            }

            var argumentBuilder = new System.Text.StringBuilder();

            // error levels - quiet
            argumentBuilder.Append("-v error ");

            // format information
            argumentBuilder.Append("-show_format ");

            // streams
            argumentBuilder.Append("-show_streams ");

            // frames
            if (showFrames)
            {
                argumentBuilder.Append("-show_frames ");
            }

            // count frames
            if (countFrames)
            {
                argumentBuilder.Append("-count_frames ");
            }

            // output format JSON
            argumentBuilder.Append("-print_format json ");

            // format as DateTime
            argumentBuilder.Append("-sexagesimal ");

            // finally, file to read
            argumentBuilder.AppendFormat("-i \"{0}\"", videoFile.FullName);

            return argumentBuilder.ToString();
        }

        /// <summary>
        /// Parses the full JSON output (as string).
        /// </summary>
        /// <param name="json">The full JSON output as string.</param>
        /// <returns>Returns a valid <see cref="VideoInfo" /> instance containing video metadata.</returns>
        /// <exception cref="System.ArgumentException">If json parameter is an empty string</exception>
        /// <exception cref="System.ArgumentNullException">If json parameter is null</exception>
        public static VideoInfo ParseOutput(string json)
        {
            ArgumentNullException.ThrowIfNull(json, "json");

            // Whitespace-only input is rejected separately from null, so the two cases throw
            // different exception types.
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentException("Input is empy", "json");
            }

            try
            {
                FFProbeInfo result = JsonConvert.DeserializeObject<FFProbeInfo>(json);

                // The deserializer returns null for JSON such as a bare "null" literal, which is
                // turned into an argument error here.
                if (result == null)
                {
                    throw new ArgumentException("json input does not have any valid json", "json");
                }

                return StandardFormat(result);
            }
            catch (Exception exception)
            {
                // The raw JSON is attached to the exception before it is rethrown, so the failing
                // output travels with the error.
                exception.Data["json"] = json;
                Log.Video.Error(exception, $"Error parsing JSON output.");
                throw;
            }
        }

        /// <summary>
        /// Parses the lines using standard Output Data line parsing.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <returns>Returns a valid <see cref="VideoInfo" /> instance containing video metadata.</returns>
        /// <exception cref="System.ArgumentException">If lines parameter does not contain any elements</exception>
        /// <exception cref="System.ArgumentNullException">If lines parameter is null</exception>
        public static VideoInfo ParseOutput(IEnumerable<string> lines)
        {
            ArgumentNullException.ThrowIfNull(lines, "lines");

            // A list is reused as-is; other sequences are enumerated once into a list so the
            // emptiness check and the join do not enumerate twice.
            var linesList = lines as IList<string> ?? lines.ToList();

            if (linesList.Any() == false)
            {
                throw new ArgumentException("Input is empy", "lines");
            }

            // read info from FFPROBE - output is JSON and formats per line...
            // this simplifies the process of parsing - just concatenate all the lines.
            var json = string.Join("\n", linesList);

            return ParseOutput(json);
        }

        /// <summary>
        /// Converts the FFPROBE JSON information to a standard format
        /// </summary>
        /// <param name="info">The parsed FFPROBE information.</param>
        /// <returns>Returns a valid <see cref="VideoInfo" /> instance containing video metadata.</returns>
        private static VideoInfo StandardFormat(FFProbeInfo info)
        {
            // Format and Streams are dereferenced without checks, so output lacking either section
            // throws here.
            ArgumentNullException.ThrowIfNull(info, "info");

            VideoInfo result = new VideoInfo();

            // read container data
            AvFormat container = new AvFormat
            {
                BitRate = Convert.ToInt64(info.Format.bit_rate),
                Duration = ConvertToTimespan(info.Format.duration),
                FormatLongName = info.Format.format_long_name,
                FormatExtension = info.Format.format_name,
                NumberOfStreams = info.Format.nb_streams,
                Size = Convert.ToInt64(info.Format.size),
                FileName = info.Format.filename,
                StartTime = ConvertToTimespan(info.Format.start_time)
            };

            // read stream information
            List<AvStream> streams = new List<AvStream>();
            // Numeric strings go through Convert.ToInt64, which gives 0 for null but throws on
            // non-numeric text.
            foreach (FFProbeStream stream in info.Streams)
            {
                AvStream s = new AvStream
                {
                    AverageFrameRate = ConvertToRational(stream.avg_frame_rate),
                    CodecName = stream.codec_name,
                    CodecTagString = stream.codec_tag_string,
                    CodecTimeBase = ConvertToRational(stream.codec_time_base),
                    DisplayAspectRatio = ConvertToRational(stream.display_aspect_ratio),
                    Duration = ConvertToTimespan(stream.duration),

#pragma warning disable CS0618 // Type or member is obsolete
                    DurationTS = stream.duration_ts,
#pragma warning restore CS0618 // Type or member is obsolete

                    FrameRate = ConvertToRational(stream.r_frame_rate),
                    HasBFrames = stream.has_b_frames > 0,
                    Height = stream.height,
                    Index = stream.index,
                    Level = stream.level,
                    PixelFormat = stream.pix_fmt,
                    SampleAspectRatio = ConvertToRational(stream.sample_aspect_ratio),
                    StartPts = stream.start_pts,
                    StartTime = ConvertToTimespan(stream.start_time),
                    Tag = stream.codec_tag,
                    TimeBase = ConvertToRational(stream.time_base),
                    TotalFrames = Convert.ToInt64(stream.nb_frames),
                    TotalReadFrames = Convert.ToInt64(stream.nb_read_frames),
                    Type = ConvertToCodecType(stream.codec_type),
                    Width = stream.width,
                    Rotation = stream.tags?.GetValueOrDefault("rotate") is string rot && double.TryParse(rot, CultureInfo.InvariantCulture, out double r) ? r : 0
                };
                streams.Add(s);
            }

            List<AvFrame> frames = new List<AvFrame>();
            // Frames appear only when -show_frames was requested, so a missing list produces an
            // empty Frames collection.
            if (info.frames != null)
            {
                foreach (FFProbeFrame frame in info.frames)
                {
                    AvFrame f = new AvFrame
                    {
                        media_type = frame.media_type,
                        stream_index = frame.stream_index,
                        key_frame = frame.key_frame,
                        PacketPts = frame.pkt_pts,
                        pkt_pts_time = ConvertToTimespan(frame.pkt_pts_time),
                        PacketDts = frame.pkt_dts,
                        pkt_dts_time = ConvertToTimespan(frame.pkt_dts_time),
                        best_effort_timestamp = frame.best_effort_timestamp,
                        best_effort_timestamp_time = ConvertToTimespan(frame.best_effort_timestamp_time),
#pragma warning disable CS0618 // Type or member is obsolete
                        pkt_duration = frame.pkt_duration,
#pragma warning restore CS0618 // Type or member is obsolete
                        pkt_duration_time = ConvertToTimespan(frame.pkt_duration_time),
                        pkt_pos = frame.pkt_pos,
                        pkt_size = frame.pkt_size,
                        width = frame.width,
                        height = frame.height,
                        PixelFormat = frame.pix_fmt,
#pragma warning disable CS0618 // Type or member is obsolete
                        sample_aspect_ratio = ConvertToRational(frame.sample_aspect_ratio),
                        pict_type = frame.pict_type,
                        coded_picture_number = frame.coded_picture_number,
                        interlaced_frame = frame.interlaced_frame,
                        top_field_first = frame.top_field_first,
                        repeat_pict = frame.repeat_pict,
                        chroma_location = frame.chroma_location
#pragma warning restore CS0618 // Type or member is obsolete
                    };

                    frames.Add(f);
                }
            }

            // assign data, and return
            result.Format = container;
            result.Streams = streams;
            result.Frames = frames;
            return result;
        }

        /// <summary>
        /// Converts codec type from a string to <see cref="CodecType" />
        /// </summary>
        /// <param name="codecType">Type of the codec.</param>
        /// <returns>Returns a valid <see cref="CodecType" /> instance.</returns>
        private static CodecType ConvertToCodecType(string codecType)
        {
            CodecType result = CodecType.Unknown;
            // A null codec type throws here; any value not listed maps to Unknown, and matching
            // ignores case.
            switch (codecType.ToLowerInvariant())
            {
                case "data":
                    result = CodecType.Data;
                    break;
                case "video":
                    result = CodecType.Video;
                    break;
                case "audio":
                    result = CodecType.Audio;
                    break;
                case "subtitle":
                    result = CodecType.Subtitle;
                    break;
                case "attachment":
                    result = CodecType.Attachment;
                    break;
                case "unknown":
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Converts a FFMPEG specification of a fraction in the following format: numerator/denominator.
        /// This method is used to parse codec_time_base, frame_rate, sample_aspect_ratio, display_aspect_ratio and time_base fields.
        /// </summary>
        /// <param name="avgFrameRate">The output string.</param>
        /// <returns>Returns a valid <see cref="Rational" /> instance.</returns>
        private static Rational ConvertToRational(string avgFrameRate)
        {
            if (string.IsNullOrWhiteSpace(avgFrameRate) == true)
            {
                return new Rational(0, 0);
            }

            // Both '/' and ':' are accepted, so "30000/1001" and "16:9" both parse into two parts.
            var spl = avgFrameRate.Split(new[] { '/', ':' }, StringSplitOptions.RemoveEmptyEntries);

            if (spl.Length == 2)
            {
                bool num1IsOk = int.TryParse(spl[0], out var numerator);
                bool num2IsOk = int.TryParse(spl[1], out var denominator);

                if (num1IsOk == true && num2IsOk == true)
                {
                    // A zero denominator such as "0/0" is passed through unchanged, so callers
                    // must check it before dividing.
                    return new Rational(numerator, denominator);
                }
            }
            // Malformed or non-integer input gives 0/0 instead of throwing.
            return new Rational(0, 0);
        }

        /// <summary>
        /// Converts time specifications from the following format 00:00:00.000000 to Timespan
        /// </summary>
        /// <param name="duration">The input string to be parsed.</param>
        /// <returns>Returns a valid <see cref="TimeSpan" /> instance.</returns>
        private static TimeSpan ConvertToTimespan(string duration)
        {
            // These formats fit only sexagesimal times under 24 hours; "0:01:30.500000" gives 90.5
            // seconds, while longer durations, negative starts or plain seconds fail to parse.
            string[] formats = new[] { "HH:mm:ss.ffffff", "H:mm:ss.ffffff" };

            if (DateTime.TryParseExact(duration, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) == true)
            {
                // Taking the date away leaves only the time of day as the duration.
                TimeSpan timeSpan = d - d.Date;
                return timeSpan;
            }
            // Anything that does not parse, including null or "N/A", becomes zero.
            return new TimeSpan();
        }
    }
}
