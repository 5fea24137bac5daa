/*
 * Holds graph-level video settings in a form XmlSerializer can write and read. TimeSpan and
 * dictionary properties are excluded from the XML, and VideoDelay travels instead through a string
 * attribute in duration format. ResizeHalf is not stored at all: it is worked out from
 * ResizeSource, and setting it replaces ResizeSource.
 */
using System;
using System.Collections.Generic;
using DirectShowLib;
using System.Xml;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// This class is created to hold and carry any other information that is needed at the graph level
    /// This is only used for serialization
    /// </summary>
    public class VideoOptions : IVideoOptions
    {
        /// <summary>
        /// Both resize infos are created here so that ResizeHalf can read ResizeSource on a fresh
        /// instance, and so can one built by deserialization.
        /// </summary>
        public VideoOptions()
        {
            ResizeEncoding = new VideoResizeInfo();
            ResizeSource = new VideoResizeInfo();

            MediaTypes = new Dictionary<int, MediaTypeDS>();
            StreamConfigCapabilities = new Dictionary<int, VideoStreamConfigCaps>();

            MediaTypeIndex = -1;
            SetMediaType = false;
            EncodeWithGigESettings = false;
        }

        #region IVideoOptions Members

        [System.Xml.Serialization.XmlIgnore]
        public System.TimeSpan VideoDelay { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute("VideoDelay", DataType = "duration")]
        public String XMLVideoDelay
        {
            get
            {
                // XmlConvert writes an xs:duration string, so a 1.5 second delay becomes "PT1.5S".
                // The setter parses that text back, and text that does not parse makes XmlConvert
                // throw.
                return XmlConvert.ToString(VideoDelay);
            }
            set
            {
                VideoDelay = XmlConvert.ToTimeSpan(value);
            }
        }

        public bool SetMediaType { get; set;}

        public int MediaTypeIndex { get; set; }

        /// <summary>
        /// Dictionaries are not serialized, so after loading from XML this holds the empty
        /// dictionary made by the constructor.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<int, MediaTypeDS> MediaTypes { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<int, VideoStreamConfigCaps>  StreamConfigCapabilities { get; set; }

        public bool EncodeWithGigESettings { get; set; }

        public bool EncodeWithDeflickerFilter { get; set; }

        public VideoInterlacedMode InterlacedInputMode { get; set; }

        /// <summary>
        /// Get-only, so it is left out of the XML and always reads false.
        /// </summary>
        public bool SaveInterlaced
        {
            get
            {
                return false;
            }
        }

        public bool SaveRawFrames { get; set; }
        public VideoResizeInfo ResizeSource { get; set; }
        public VideoResizeInfo ResizeEncoding { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool ResizeHalf 
        {
            get
            {
                // True only for a percentage resize with both scales exactly 0.5.
                return (ResizeSource.VideoResizeSizeType == VideoResizeSizeTypeEnum.Percentage) &&
                    (ResizeSource.ResizeWidth == .5) &&
                    (ResizeSource.ResizeHeight == .5);
            }
            set
            {
                if (value == true)
                {
                    VideoResizeInfo vr = new VideoResizeInfo();
                    vr.VideoResizeSizeType = VideoResizeSizeTypeEnum.Percentage;
                    vr.ResizeWidth = .5;
                    vr.ResizeHeight =  .5;
                    ResizeSource = vr;
                }
                else
                {
                    // Any other resize held in ResizeSource is discarded here too, not just a
                    // half-size one.
                    ResizeSource =  new VideoResizeInfo();
                }
            }
        }
        #endregion
    }
}
