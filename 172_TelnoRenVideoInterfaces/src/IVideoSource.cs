/*
 * Describes a video source by name, angle, identifier, camera angle and source type, together with
 * its common settings and an enabled flag. Mirror and Flip can be set here, while IVideoElement
 * exposes them as read-only.
 */
using System;

namespace TelnoRen.Video.Interfaces
{
    public interface IVideoSource
    {
        string Name { get; }
        string Angle { get; }
        string Identifier { get; }

        Common.CameraAngleEnum CameraAngle { get; }
        VideoSourceType Type { get; }

        VideoSourceSettingsCommon SettingsCommon { get; } 

        Boolean IsEnabled { get; }

        Boolean Mirror { get; set; }
        Boolean Flip { get; set; }
    }
}
