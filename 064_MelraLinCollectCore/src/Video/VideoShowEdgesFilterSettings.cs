/*
 * Holds the edge-display toggle and four integer luminance values, which the constructor sets to A
 * 255, R 76, G 150 and B 28.
 */
namespace MelraLin.Collect.Core.Video;

public class VideoShowEdgesFilterSettings
{
    public VideoShowEdgesFilterSettings()
    {
        LuminanceA = 255;
        LuminanceR = 76;
        LuminanceG = 150;
        LuminanceB = 28;
    }

    public bool Enabled { get; set; } = false;
    public int LuminanceA { get; set; }
    public int LuminanceB { get; set; }
    public int LuminanceG { get; set; }
    public int LuminanceR { get; set; }
}
