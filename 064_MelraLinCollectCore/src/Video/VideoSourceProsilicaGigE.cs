/*
 * ProsilicaGigE video source. Both constructors set the type and create fresh settings, so
 * SettingsProsilicaGigE starts non-null, and VideoSourceDefaults applies raw Bayer defaults to it.
 */
using System;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

[Serializable]
public class VideoSourceProsilicaGigE : VideoSource
{
    public VideoSourceProsilicaGigE()
    {
        Type = VideoSourceTypeEnum.ProsilicaGigE;
        SettingsProsilicaGigE = new VideoSourceSettingsProsilicaGigE();
    }

    public VideoSourceProsilicaGigE(VideoSourceIdentifier identifier, string name)
    : base(identifier, name)
    {
        Type = VideoSourceTypeEnum.ProsilicaGigE;
        SettingsProsilicaGigE = new VideoSourceSettingsProsilicaGigE();
    }

    public VideoSourceSettingsProsilicaGigE SettingsProsilicaGigE { get; set; }
}
