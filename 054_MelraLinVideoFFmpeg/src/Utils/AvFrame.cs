/*
 * Plain property bag for one decoded frame, with no behaviour of its own: stream identity, packet
 * timing held both as integer ticks and as TimeSpan, packet position and size, and video picture
 * details such as size, pixel format, aspect ratio and field order.
 */
using System;
using System.Numerics;
using MelraLin.Utils.Types;

namespace MelraLin.Video.FFmpeg.Utils;

public sealed class AvFrame
{
        public string media_type { get; set; }       // "Audio", "Video", "Subtitle"
    public int stream_index { get; set; }
    public int key_frame { get; set; }

    public int PacketPts { get; set; }
    public System.TimeSpan  pkt_pts_time { get; set; }
    public int PacketDts { get; set; }
    public System.TimeSpan pkt_dts_time { get; set; }

    /// <summary>
    /// Each integer timing field is paired with a TimeSpan field holding the same quantity as time.
    /// </summary>
    public int best_effort_timestamp { get; set; }
    public System.TimeSpan best_effort_timestamp_time { get; set; }
    public int pkt_duration { get; set; }
    public System.TimeSpan pkt_duration_time { get; set; }

    public int pkt_pos { get; set; }
    public int pkt_size { get; set; }

    // Video-specific:
    public int width { get; set; }
    public int height { get; set; }
    public string PixelFormat { get; set; }
    public Rational sample_aspect_ratio { get; set; }

    public string pict_type { get; set; }        // I/P/B
    public int coded_picture_number { get; set; }
    public int interlaced_frame { get; set; }
    public int top_field_first { get; set; }
    public int repeat_pict { get; set; }

    public string chroma_location { get; set; }
}
