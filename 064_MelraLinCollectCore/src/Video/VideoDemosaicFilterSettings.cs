/*
 * Holds the demosaic algorithm choice; the constructor and ResetToDefaults both set Bilinear, so a
 * new object and a reset one agree.
 */
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

public class VideoDemosaicFilterSettings
{
    public VideoDemosaicFilterSettings()
    {
        Algorithm = DemosaicAlgorithmEnum.Bilinear;
    }
    
    public DemosaicAlgorithmEnum Algorithm { get; set; }
    
    /// <summary>
    /// Resets to default settings (Bilinear selected).
    /// </summary>
    public void ResetToDefaults()
    {
        Algorithm = DemosaicAlgorithmEnum.Bilinear;
    }
}
