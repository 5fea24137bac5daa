/*
 * DirectShow video source that holds DirectShow settings and a map of pixel-format replacements.
 * The FileInfo constructor reuses the class to describe a video file.
 */
using System.IO;
using System.Xml.Serialization;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

[Serializable]
public class VideoSourceDirectShow : VideoSource
{
    public VideoSourceDirectShow()
    {
        Type = VideoSourceTypeEnum.DirectShow;
        SettingsDirectShow = new VideoSourceSettingsDirectShow();
        // Both the parameterless and the identifier constructor create this dictionary.
        PixelFormatReplacements = new Dictionary<ImagePixelFormatEnum, ImagePixelFormatEnum>();
    }

    public VideoSourceDirectShow(VideoSourceIdentifier identifier, string s) : base(identifier, s)
    {
        Type = VideoSourceTypeEnum.DirectShow;
        SettingsDirectShow = new VideoSourceSettingsDirectShow();
        PixelFormatReplacements = new Dictionary<ImagePixelFormatEnum, ImagePixelFormatEnum>();
    }

    /// <summary>
    /// Chains to the parameterless constructor, then turns the object into a file source. The type
    /// becomes File, the identifier is the full path and the name is the bare file name.
    /// OriginalSourceType None means VideoSourceDefaults enables no filters for it.
    /// </summary>
    public VideoSourceDirectShow(FileInfo file) : this()
    {
        Type = VideoSourceTypeEnum.File;
        Name = file.Name;
        Originalname = file.Name;
        Identifier = file.FullName;
        OriginalSourceType = VideoSourceTypeEnum.None;
    }

    public VideoSourceSettingsDirectShow SettingsDirectShow { get; set; }

    /// <summary>
    /// Excluded from XML, so a deserialized instance keeps the empty dictionary created by the
    /// parameterless constructor.
    /// </summary>
    [XmlIgnore]
    public Dictionary<ImagePixelFormatEnum, ImagePixelFormatEnum> PixelFormatReplacements { get; set; }
}
