/*
 * HALCON video source. Both constructors set the type and a fresh settings object, and
 * VideoSourceDefaults treats this type as a raw Bayer camera.
 */
using System;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

[Serializable]
public class VideoSourceHalcon : VideoSource
{
    public VideoSourceHalcon()
    {
        Type = VideoSourceTypeEnum.HALCON;
        SettingsHalcon = new VideoSourceSettingsHalcon();
    }

    public VideoSourceHalcon(VideoSourceIdentifier identifier, string name)
    : base(identifier, name)
    {
        Type = VideoSourceTypeEnum.HALCON;
        SettingsHalcon = new VideoSourceSettingsHalcon();
    }

    public VideoSourceSettingsHalcon SettingsHalcon { get; set; }
}
