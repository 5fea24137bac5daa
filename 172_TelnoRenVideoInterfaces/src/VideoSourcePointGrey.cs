/*
 * Describes a PointGrey camera as a VideoSource, with an empty PointGrey settings object from
 * whichever constructor is used.
 */
using System;

namespace TelnoRen.Video.Interfaces
{
    public class VideoSourcePointGrey : VideoSource
    {
        public VideoSourcePointGrey()
        {
            Type = VideoSourceType.PointGrey;
            SettingsPointGrey = new VideoSourceSettingsPointGrey();
        }

        public VideoSourcePointGrey(string toString, string format)
            : base(VideoSourceType.PointGrey, toString, format)
        {
            // Assigned after the base call, so the new source reports PointGrey.
            Type = VideoSourceType.PointGrey;
            SettingsPointGrey = new VideoSourceSettingsPointGrey();
        }

        public VideoSourceSettingsPointGrey SettingsPointGrey { get; set; }
    }
}
