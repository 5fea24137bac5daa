/*
 * PointGrey video source. Both constructors set the type and a new settings object, and
 * VideoSourceDefaults applies raw Bayer camera filter defaults to this type.
 */
using System;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

[Serializable]
public class VideoSourcePointGrey : VideoSource
{
    public VideoSourcePointGrey()
    {
        Type = VideoSourceTypeEnum.PointGrey;
        SettingsPointGrey = new VideoSourceSettingsPointGrey();
    }

    public VideoSourcePointGrey(VideoSourceIdentifier identifier, string name)
    : base(identifier, name)
    {
        Type = VideoSourceTypeEnum.PointGrey;
        SettingsPointGrey = new VideoSourceSettingsPointGrey();
    }

    public VideoSourceSettingsPointGrey SettingsPointGrey { get; set; }
}
