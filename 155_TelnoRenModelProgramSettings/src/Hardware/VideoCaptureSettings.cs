/*
 * Holds the video capture settings: an enabled flag and a DV delay that defaults to 60 ms.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace TelnoRen.Model.ProgramSettings.Hardware
{
    public class VideoCaptureSettings
    {
        private TimeSpan _dvDelay;

        public VideoCaptureSettings()
        {
            IsEnabled = true;
            DVDelay = TimeSpan.FromMilliseconds(60);
        }

        public bool IsEnabled { get; set; }

        [XmlIgnore]
        public TimeSpan DVDelay { get { return _dvDelay; } set { _dvDelay = value; } }

        /// <summary>
        /// The TimeSpan property is ignored by the XML serializer, so the delay is saved through
        /// this string as an xs:duration attribute; 60 ms becomes PT0.06S.
        /// </summary>
        [XmlAttribute("DVDelay", DataType = "duration")]
        public string XMLDVDelay { get { return XmlConvert.ToString(_dvDelay); } set { _dvDelay = XmlConvert.ToTimeSpan(value); } }
    }
}
