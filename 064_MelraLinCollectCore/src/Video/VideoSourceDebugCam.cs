/*
 * Debug camera source with its own settings object. Both constructors set the same state: DebugCam
 * type, disabled, but marked connected.
 */
using System;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

[Serializable]
public class VideoSourceDebugCam : VideoSource
{
    public VideoSourceDebugCam()
    {
        Settings = new VideoSourceDebugCamSettings();
        Type = VideoSourceTypeEnum.DebugCam;
        IsEnabled = false;
        IsConnected = true;
    }

    public VideoSourceDebugCamSettings Settings { get; set; }

    /// <summary>
    /// These assignments run after the base constructor, so they decide the final Type and flags.
    /// </summary>
    public VideoSourceDebugCam(VideoSourceIdentifier identifier, string name)
    : base(identifier, name)
    {
        Settings = new VideoSourceDebugCamSettings();
        Type = VideoSourceTypeEnum.DebugCam;
        IsEnabled = false;
        IsConnected = true;
    }
}
