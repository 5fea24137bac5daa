/*
 * Holds unsharp-mask settings with two parameter sets: custom luma and chroma kernel sizes and
 * amounts, and the amounts used in default mode. ResetToDefaults restores the constructor's values
 * and turns UseCustom off.
 */
namespace MelraLin.Collect.Core.Video;

public class VideoUnsharpFilterSettings
{
    public VideoUnsharpFilterSettings()
    {
        CustomLumaSizeX = 5;
        CustomLumaSizeY = 5;
        CustomLumaAmount = 1.0f;
        CustomChromaSizeX = 5;
        CustomChromaSizeY = 5;
        CustomChromaAmount = 0.0f;

        DefaultModeLumaAmount = 1.0f;
        DefaultModeChromaAmount = 0.0f;
    }

    public float CustomChromaAmount { get; set; }

    public int CustomChromaSizeX { get; set; }

    public int CustomChromaSizeY { get; set; }

    public float CustomLumaAmount { get; set; }

    public int CustomLumaSizeX { get; set; }

    public int CustomLumaSizeY { get; set; }

    public float DefaultModeChromaAmount { get; set; }

    public float DefaultModeLumaAmount { get; set; }

    public bool Enabled { get; set; }

    /// <summary>
    /// False after construction and after a reset.
    /// </summary>
    public bool UseCustom { get; set; }

    /// <summary>
    /// Enabled is left unchanged. Every other setting returns to its constructor value.
    /// </summary>
    public void ResetToDefaults()
    {
        CustomLumaSizeX = 5;
        CustomLumaSizeY = 5;
        CustomLumaAmount = 1.0f;
        CustomChromaSizeX = 5;
        CustomChromaSizeY = 5;
        CustomChromaAmount = 0.0f;

        DefaultModeLumaAmount = 1.0f;
        DefaultModeChromaAmount = 0.0f;

        UseCustom = false;
    }
}
