/*
 * Describes one video capture source, built from either a DirectShow filter or a GigE camera. A
 * filter is kept only as its moniker string, and a GigE camera only as its unique id. Type records
 * which kind of source it is. The delay is read from the shared settings' DV delay.
 */
using System;
using DirectX.Capture;
using TelnoRen.Video.Interfaces;
using TelnoRen.Video.Prosilica.GigE;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class VideoSource : IVideoSource
    {
        public VideoSource()
        {
            Enabled = true;
        }

        public VideoSource(Filter filter) : this()
        {
            Filter = filter;
            // Only a filter with this exact name counts as DV; every other filter is DirectShow.
            if (Filter.Name == "Microsoft DV Camera and VCR")
                Type = VideoSourceType.Dv;
            else
                Type = VideoSourceType.DirectShow;
            
            Name = filter.Name;
        }

        public VideoSource(GigECamera gigeCamera) : this()
        {
            Filter = null;
            GigECameraId = gigeCamera.Info.UniqueId;
            Type = VideoSourceType.Gige;
            Name = gigeCamera.Name;
        }

        public uint GigECameraId { get; set; }

        /// <summary>
        /// The filter constructor runs first, then the given name replaces the filter's name.
        /// </summary>
        public VideoSource(string name, Filter filter) : this(filter)
        {
            Name = name;
        }

        public VideoSource(string name, GigECamera source) : this(source)
        {
            Name = name;
        }

        public bool Enabled { get; set; }

        public string MonikerString { get; set; }

        public Filter Filter
        {
            get
            {
                // Builds a new Filter from the moniker on every read.
                if (MonikerString != null)
                    return new Filter(MonikerString);
                return null;
            }
            set
            {
                if (value != null)
                    MonikerString = value.MonikerString;
            }
        }

        public VideoSourceType Type { get; set; }
        public bool IsPrimarySource { get; set; }
        public TimeSpan VideoDelay { get { return SettingsModel.Instance.Hardware.VideoCapture.DVDelay; } }

        public string Name { get; set; }
    }
}
