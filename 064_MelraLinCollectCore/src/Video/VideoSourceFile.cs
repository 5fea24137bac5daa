/*
 * Video source read from a file, carrying file-specific settings; both identifier-based
 * constructors give it type File.
 */
using System.IO;
using System.Xml.Serialization;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

[Serializable]
public class VideoSourceFile : VideoSource
{
    public VideoSourceFile()
    {
        Type = VideoSourceTypeEnum.File;
        SettingsFile = new VideoSourceSettingsFile();
    }

    public VideoSourceFile(VideoSourceIdentifier identifier, string s) : base(identifier, s)
    {
        Type = VideoSourceTypeEnum.File;
        SettingsFile = new VideoSourceSettingsFile();
    }

    /// <summary>
    /// The base receives an identifier built from the full path with type File. The body then sets
    /// the name, original name and identifier again, plus OriginalSourceType None, for which
    /// VideoSourceDefaults enables no filters.
    /// </summary>
    public VideoSourceFile(FileInfo file) : base(new VideoSourceIdentifier(file.FullName, VideoSourceTypeEnum.File), file.Name)
    {
        Type = VideoSourceTypeEnum.File;
        Name = file.Name;
        Originalname = file.Name;
        Identifier = file.FullName;
        OriginalSourceType = VideoSourceTypeEnum.None;
        SettingsFile = new VideoSourceSettingsFile();
    }

    public VideoSourceSettingsFile SettingsFile { get; set; }
}
