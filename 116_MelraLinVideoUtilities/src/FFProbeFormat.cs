namespace MelraLin.Video.Utilities;

/// <summary>
/// The "format" object of ffprobe's JSON output (-show_format): the container of a media file.
/// Numbers that ffprobe writes as strings (sizes, bit rate) and sexagesimal times stay strings.
/// </summary>
public sealed class FFProbeFormat
{
    public string filename { get; set; }
    public int nb_streams { get; set; }
    public string format_name { get; set; }
    public string format_long_name { get; set; }
    public string start_time { get; set; }
    public string duration { get; set; }
    public string size { get; set; }
    public string bit_rate { get; set; }
}
