/*
 * Describes an IDS uEye camera as a VideoSource keyed by serial number, with empty uEye settings
 * from either constructor.
 */
using System;

namespace TelnoRen.Video.Interfaces
{
    public class VideoSourceUEye : VideoSource
    {
        public VideoSourceUEye()
        {
            Type = VideoSourceType.IDSUEye;
            SettingsUEye = new VideoSourceSettingsUEye();
        }

        public VideoSourceUEye(string serNo, string format)
            : base(VideoSourceType.IDSUEye, serNo, format)
        {
            Type = VideoSourceType.IDSUEye;
            SettingsUEye = new VideoSourceSettingsUEye();
        }

        public VideoSourceSettingsUEye SettingsUEye { get; set; }

        /// <summary>
        /// No constructor sets this, so it stays zero until assigned.
        /// </summary>
        public UInt32 DeviceID { get; set; }
    }
}
