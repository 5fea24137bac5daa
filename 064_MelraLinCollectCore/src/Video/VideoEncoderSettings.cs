/*
 * Encoder choices: EncodingProfile starts as Balanced, CustomQscale, CustomQmin and CustomQmax
 * start at 6, 2 and 25, and UseCustom starts false.
 */
namespace MelraLin.Collect.Core.Video;

public class VideoEncoderSettings
{
    public VideoEncoderSettings()
    {
        EncodingProfile = VideoEncodingProfileEnum.Balanced;
        CustomQscale = 6;
        CustomQmin = 2;
        CustomQmax = 25;
    }

    public int CustomQmax { get; set; }

    public int CustomQmin { get; set; }

    public int CustomQscale { get; set; }
    
    public VideoEncodingProfileEnum EncodingProfile { get; set; }

    public bool UseCustom { get; set; }
}
