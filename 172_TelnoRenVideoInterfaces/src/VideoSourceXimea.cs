/*
 * Describes a Ximea camera as a VideoSource with empty Ximea settings from either constructor.
 */
using System;

namespace TelnoRen.Video.Interfaces
{
    public class VideoSourceXimea : VideoSource
    {
        public VideoSourceXimea()
        {
            Type = VideoSourceType.Ximea;
            SettingsXimea = new VideoSourceSettingsXimea();
        }

        public VideoSourceXimea(int serNo, string format) 
            : base(VideoSourceType.Ximea, serNo.ToString(), format)
        {
			Type = VideoSourceType.Ximea;
			SettingsXimea = new VideoSourceSettingsXimea();
        }

		public VideoSourceSettingsXimea SettingsXimea
		{
			get;
			set;
		}

		/// <summary>
		/// This is not filled from serNo, so it stays zero until assigned.
		/// </summary>
		public UInt32 DeviceSerial { get; set; }
	}
}
