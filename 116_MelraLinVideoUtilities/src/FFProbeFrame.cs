namespace MelraLin.Video.Utilities;

/// <summary>
/// One entry of the "frames" list of ffprobe's JSON output (-show_frames). Times stay in ffprobe's
/// sexagesimal text; fields a newer ffprobe no longer writes keep their default.
/// </summary>
public sealed class FFProbeFrame
{
    public string media_type { get; set; }
    public int stream_index { get; set; }
    public int key_frame { get; set; }
    public int pkt_pts { get; set; }
    public string pkt_pts_time { get; set; }
    public int pkt_dts { get; set; }
    public string pkt_dts_time { get; set; }
    public int best_effort_timestamp { get; set; }
    public string best_effort_timestamp_time { get; set; }

    [Obsolete("ffprobe writes duration instead.")]
    public int pkt_duration { get; set; }

    public string pkt_duration_time { get; set; }
    public int pkt_pos { get; set; }
    public int pkt_size { get; set; }
    public int width { get; set; }
    public int height { get; set; }
    public string pix_fmt { get; set; }
    public string sample_aspect_ratio { get; set; }
    public string pict_type { get; set; }

    [Obsolete("ffprobe no longer writes the coded picture number.")]
    public int coded_picture_number { get; set; }

    public int interlaced_frame { get; set; }
    public int top_field_first { get; set; }
    public int repeat_pict { get; set; }
    public string chroma_location { get; set; }
}
