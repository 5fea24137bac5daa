namespace MelraLin.Video.Utilities;

/// <summary>
/// One entry of the "streams" list of ffprobe's JSON output (-show_streams). Rates and ratios stay
/// in ffprobe's "num/den" or "num:den" text, times in its sexagesimal text.
/// </summary>
public sealed class FFProbeStream
{
    public int index { get; set; }
    public string codec_name { get; set; }
    public string codec_type { get; set; }
    public string codec_time_base { get; set; }
    public string codec_tag_string { get; set; }
    public string codec_tag { get; set; }
    public int width { get; set; }
    public int height { get; set; }
    public int has_b_frames { get; set; }
    public string sample_aspect_ratio { get; set; }
    public string display_aspect_ratio { get; set; }
    public string pix_fmt { get; set; }
    public int level { get; set; }
    public string r_frame_rate { get; set; }
    public string avg_frame_rate { get; set; }
    public string time_base { get; set; }
    public long start_pts { get; set; }
    public string start_time { get; set; }

    [Obsolete("ffprobe reports the duration in time-base units; use duration.")]
    public int duration_ts { get; set; }

    public string duration { get; set; }
    public string nb_frames { get; set; }

    /// <summary>Only present with -count_frames.</summary>
    public string nb_read_frames { get; set; }

    /// <summary>Stream metadata, e.g. "rotate".</summary>
    public Dictionary<string, string> tags { get; set; }
}
