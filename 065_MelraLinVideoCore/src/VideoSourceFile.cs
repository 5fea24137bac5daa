/*
 * Serializable video source of the File type. The FileInfo constructor builds the identifier from
 * the file's full path, uses the bare file name as both name and original name, and sets the
 * original source type to None.
 */
#region

using System;
using System.IO;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Utils;

#endregion

namespace MelraLin.Video.Core
{
    [Serializable]
    public class VideoSourceFile : VideoSource
    {
        public VideoSourceFile()
        {
            Type = VideoSourceTypeEnum.File;
        }

        public VideoSourceFile(VideoSourceIdentifier identifier, string s)
            : base(identifier, s)
        {
            Type = VideoSourceTypeEnum.File;
        }

        /// <summary>
        /// Example: a file at C:\clips\a.avi gives the identifier path C:\clips\a.avi and the name
        /// a.avi.
        /// </summary>
        public VideoSourceFile(FileInfo file)
            : base(new VideoSourceIdentifier(file.FullName, VideoSourceTypeEnum.File), file.Name)
        {
            Type = VideoSourceTypeEnum.File;
            Name = file.Name;
            Originalname = file.Name;
            Identifier = file.FullName;
            OriginalSourceType = VideoSourceTypeEnum.None;
        }
    }
}
