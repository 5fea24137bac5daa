/*
 * MVS video source. Both constructors set the type and fresh settings, and VideoSourceDefaults
 * gives this type raw Bayer camera filter defaults.
 */
using System;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

[Serializable]
public class VideoSourceMVS : VideoSource
{
    public VideoSourceMVS()
    {
        Type = VideoSourceTypeEnum.MVS;
        SettingsMVS = new VideoSourceSettingsMVS();
    }

    public VideoSourceMVS(VideoSourceIdentifier identifier, string name)
    : base(identifier, name)
    {
        Type = VideoSourceTypeEnum.MVS;
        SettingsMVS = new VideoSourceSettingsMVS();
    }

    public VideoSourceSettingsMVS SettingsMVS { get; set; }
}
