/*
 * Describes a DirectShow video source, adding DirectShow-specific settings and a table of pixel
 * format replacements to the base VideoSource data.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;

namespace MelraLin.Video.DirectShow
{
    [Serializable]
    public class VideoSourceDirectShow : VideoSource
    {
        public VideoSourceDirectShow()
        {
            Type = VideoSourceTypeEnum.DirectShow;
            SettingsDirectShow = new VideoSourceSettingsDirectShow();
            PixelFormatReplacements = new Dictionary<VideoPixelFormatEnum, VideoPixelFormatEnum>();
        }

        public VideoSourceDirectShow(VideoSourceIdentifier identifier, string s) : base(identifier, s)
        {
            Type = VideoSourceTypeEnum.DirectShow;
            SettingsDirectShow = new VideoSourceSettingsDirectShow();
        }

        /// <summary>
        /// Chains to the parameterless constructor for the settings and replacement table, then
        /// overrides its DirectShow type with File and uses the file's full path as the identifier.
        /// </summary>
        public VideoSourceDirectShow(FileInfo file) : this()
        {
            Type = VideoSourceTypeEnum.File;
            Name = file.Name;
            Originalname = file.Name;
            Identifier = file.FullName;
            OriginalSourceType = VideoSourceTypeEnum.Unknown;
        }

        public VideoSourceSettingsDirectShow SettingsDirectShow { get; set; }

        /// <summary>
        /// XmlSerializer skips this property, so its contents do not round-trip through XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<VideoPixelFormatEnum, VideoPixelFormatEnum> PixelFormatReplacements { get; set; }
    }
}
