using System.Collections.Generic;
using MelraLin.Utils.Types;

namespace MelraLin.Video.FFmpeg.Utils
{
    /// <summary>
    /// Video Information.
    /// </summary>
    public sealed class VideoInfo
    {
        /// <summary>
        /// The available media streams.
        /// </summary>
        public List<AvStream> Streams { get; set; }

        /// <summary>
        /// The media container format.
        /// </summary>
        public AvFormat Format { get; set; }

        /// <summary>
        /// The frames.
        /// </summary>
        public List<AvFrame> Frames { get; set; }
    }

    /// <summary>
    /// Media format information.
    /// </summary>
    public sealed class AvFormat
    {
        /// <summary>
        /// Name from the format.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Format number of streams.
        /// </summary>
        public int NumberOfStreams { get; set; }

        /// <summary>
        /// The extension format.
        /// </summary>
        public string FormatExtension { get; set; }

        /// <summary>
        /// The container long name (friendly).
        /// </summary>
        public string FormatLongName { get; set; }

        /// <summary>
        /// The media start time.
        /// </summary>
        public System.TimeSpan StartTime { get; set; }

        /// <summary>
        /// The media duration.
        /// </summary>
        public System.TimeSpan Duration { get; set; }

        /// <summary>
        /// Container size.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// The media bitrate of the container.
        /// </summary>
        public long BitRate { get; set; }
    }

    /// <summary>
    /// Represents a Media Stream.
    /// </summary>
    public sealed class AvStream
    {
        /// <summary>
        /// Stream index
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Codec name.
        /// </summary>
        public string CodecName { get; set; }

        /// <summary>
        /// Kind of media this stream represents.
        /// </summary>
        public CodecType Type { get; set; }

        /// <summary>
        /// Codec time base.
        /// </summary>
        public Rational CodecTimeBase { get; set; }

        /// <summary>
        /// Codec tag string.
        /// </summary>
        public string CodecTagString { get; set; }

        /// <summary>
        /// Codec tag.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// For video, the picture width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// For video, the picture height.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Indicates if the stream has B frames.
        /// </summary>
        public bool HasBFrames { get; set; }

        /// <summary>
        /// Represents the approximate ratio of a single sample in the video.
        /// </summary>
        public Rational SampleAspectRatio { get; set; }

        /// <summary>
        /// Represents the Display Aspect Ratio of the stream.
        /// </summary>
        public Rational DisplayAspectRatio { get; set; }

        /// <summary>
        /// The encoding pixel format.
        /// </summary>
        public string PixelFormat { get; set; }

        /// <summary>
        /// Codec level
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// Represents the real frame rate of the media stream.
        /// </summary>
        public Rational FrameRate { get; set; }

        /// <summary>
        /// Represents the average frame rate.
        /// </summary>
        public Rational AverageFrameRate { get; set; }

        /// <summary>
        /// Represents the codec time base.
        /// </summary>
        public Rational TimeBase { get; set; }

        /// <summary>
        /// The stream start time as a timestamp.
        /// </summary>
        public long StartPts { get; set; }

        /// <summary>
        /// Represents the stream start time in seconds.
        /// </summary>
        public System.TimeSpan StartTime { get; set; }

        /// <summary>
        /// Represents the duration of the stream as timestamp.
        /// </summary>
        public int DurationTS { get; set; }

        /// <summary>
        /// Represents the stream duration in seconds.
        /// </summary>
        public System.TimeSpan Duration { get; set; }

        /// <summary>
        /// The total frames in the video.
        /// </summary>
        public long TotalFrames { get; set; }

        /// <summary>
        /// The total number of frames read when doing a full count of frames.
        /// http://ffmpeg.org/ffprobe-all.html#Use-ffprobe-to-count-frames
        /// </summary>
        public long TotalReadFrames { get; set; }

        /// <summary>
        /// Video rotation in degrees from the rotate metadata tag of the stream.
        /// </summary>
        public double Rotation { get; set; }

        /// <summary>
        /// True when the stream's base frame rate (r_frame_rate) and its average rate (avg_frame_rate) differ, as in a
        /// variable-frame-rate recording; false when the average is unknown (0 or no denominator).
        /// </summary>
        public bool IsVariableFrameRate =>
            AverageFrameRate.Numerator != 0 && AverageFrameRate.Denominator != 0 && FrameRate.Denominator != 0
            && (long)FrameRate.Numerator * AverageFrameRate.Denominator != (long)AverageFrameRate.Numerator * FrameRate.Denominator;
    }
}
