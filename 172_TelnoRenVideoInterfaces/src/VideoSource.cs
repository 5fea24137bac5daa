using System;
using TelnoRen.Video.Common;

namespace TelnoRen.Video.Interfaces
{
    /// <summary>
    /// One video source (camera, DV deck or file). Identifier tells apart sources with the same
    /// Name; Originalname keeps the name the device reported when Name is changed by the user.
    /// </summary>
    public class VideoSource : IVideoSource
    {
        public VideoSource()
        {
            Type = VideoSourceType.Unknown;
            OriginalSourceType = VideoSourceType.Unknown;
            IsEnabled = true;
            SettingsCommon = new VideoSourceSettingsCommon();
            SettingsEncoding = new VideoSourceSettingsEncoding();
            ImageSettingsTransforms = ImageProcessingTransforms.Default;
        }

        /// <summary>
        /// The source as found on the system: its kind, its identifier (moniker or serial number)
        /// and the name it reports.
        /// </summary>
        public VideoSource(VideoSourceType type, string identifier, string name)
            : this()
        {
            Type = type;
            OriginalSourceType = type;
            Identifier = identifier;
            Name = name;
            Originalname = name;
        }

        public string Name { get; set; }
        public string Originalname { get; set; }
        public string Identifier { get; set; }

        /// <summary>
        /// The angle name as the user wrote it; CameraAngle is what it is read as.
        /// </summary>
        public string Angle { get; set; }

        public CameraAngleEnum CameraAngle
        {
            get { return CameraAngleNameParseHelper.ParseCameraAngle(Angle); }
        }

        public VideoSourceType Type { get; set; }

        /// <summary>
        /// The kind of source a file was recorded from; Unknown when not known.
        /// </summary>
        public VideoSourceType OriginalSourceType { get; set; }

        public VideoSourceSettingsCommon SettingsCommon { get; set; }
        public VideoSourceSettingsEncoding SettingsEncoding { get; set; }
        public ImageProcessingTransforms ImageSettingsTransforms { get; set; }

        public Boolean IsEnabled { get; set; }
        public Boolean Mirror { get; set; }
        public Boolean Flip { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
