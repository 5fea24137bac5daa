/*
 * Maps a recorded video clip through Castle ActiveRecord. It stores the clip's name, camera angle,
 * source type and the paths of its video and thumbnail files, and it references the HardwareData
 * it belongs to. CreateVideoSource turns a stored clip back into a DirectShow source description
 * marked as imported video. On deletion, both files are handed to FileDeleteHelper to be removed
 * asynchronously.
 */
using System;
using System.IO;
using Castle.ActiveRecord;
using TelnoRen.Common;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;
using TelnoRen.Persistence.ActiveRecord.EntityBase;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Model.Persistence.DB.Entities
{
    [ActiveRecord("VideoClip", Lazy = true)]
    public class VideoClip : EntityBaseClass<VideoClip>, IVideoClip
    {
        private string _angle;
        private string _name;
        private VideoSourceType _sourceType;
        private string _thumbnailFilePath;
        private string _videoFilePath;

        public VideoClip()
        {
        }

        /// <summary>
        /// Only the name is supplied; the angle gets a fixed placeholder and SourceType keeps its
        /// default value.
        /// </summary>
        public VideoClip(string name)
            : this()
        {
            Name = name;
            Angle = "Default Angle";
        }

        /// <summary>
        /// A null source gives placeholder name and angle and a File source type. The file path is
        /// assigned in both cases.
        /// </summary>
        public VideoClip(IVideoSource source, string filePath)
            : this()
        {
            if (source == null)
            {
                Name = "Default Name";
                Angle = "Default Angle";
                SourceType = VideoSourceType.File;
            }
            else
            {
                Name = source.Name;
                Angle = source.Angle;
                SourceType = source.Type;
            }

            VideoFilePath = filePath;
        }

        [PrimaryKey(PrimaryKeyType.Native, "VideoClipID", Generator = PrimaryKeyType.Native)]
        public virtual int id { get; set; }

        /// <summary>
        /// Cascade = Delete on this reference means deleting a clip also deletes the HardwareData
        /// it points to.
        /// </summary>
        [BelongsTo("HardwareDataID", Cascade = CascadeEnum.Delete, Type = typeof(HardwareData))]
        public virtual IHardwareData HardwareData { get; set; }

        [Property]
        public virtual string Name
        {
            get { return _name; }
            set { SetValue(ref _name, value); }
        }

        [Property]
        public virtual string Angle
        {
            get { return _angle; }
            set { SetValue(ref _angle, value); }
        }

        /// <summary>
        /// An empty or null Angle falls back to Name. For example, Angle "" and Name "Cam A" give
        /// "Cam A".
        /// </summary>
        public virtual string AngleOrName
        {
            get { return !string.IsNullOrEmpty(Angle) ? Angle : Name; }
        }

        /// <summary>
        /// This property has no [Property] attribute, so ActiveRecord does not map it to a column.
        /// </summary>
        public virtual VideoSourceType SourceType
        {
            get { return _sourceType; }
            set { SetValue(ref _sourceType, value); }
        }

        [Property]
        public virtual string VideoFilePath
        {
            get { return _videoFilePath; }
            set { SetValue(ref _videoFilePath, value); }
        }

        [Property]
        public virtual string ThumbnailFilePath
        {
            get { return _thumbnailFilePath; }
            set { SetValue(ref _thumbnailFilePath, value); }
        }

        /// <summary>
        /// This property is still mapped, and the version 18 to 19 migration selects clips with
        /// IsPrimaryClip=1.
        /// </summary>
        [Property]
        [Obsolete]
        public virtual bool IsPrimaryClip { get; set; }

        /// <summary>
        /// The result is always typed ImportedVideo. The clip's own type is kept in
        /// OriginalSourceType, the video path becomes Identifier, and the caller's id2 becomes
        /// Identifier2.
        /// </summary>
        public virtual VideoSourceDirectShow CreateVideoSource(string id2)
        {
            var src = new VideoSourceDirectShow
                {
                    Type = VideoSourceType.ImportedVideo,
                    OriginalSourceType = SourceType,
                    Name = Name,
                    Originalname = Name,
                    Angle = Angle,
                    Identifier = VideoFilePath,
                    Identifier2 = id2
                };

            return src;
        }

        /// <summary>
        /// Only the extension of the video path is swapped. For example, "clips/take1.avi" gives
        /// "clips/take1.jpg".
        /// </summary>
        public virtual string GetDefaultThumbnailFileName(string extension = ".jpg")
        {
            return Path.ChangeExtension(VideoFilePath, extension);
        }

        protected override void OnDelete()
        {
            base.OnDelete();
            DeleteFiles();
        }

        /// <summary>
        /// Null paths are skipped. The files are only marked for asynchronous deletion here, and
        /// any exception, such as FileInfo rejecting an empty path, is logged as an error rather
        /// than thrown.
        /// </summary>
        public virtual void DeleteFiles()
        {
            try
            {
                if (VideoFilePath != null)
                    FileDeleteHelper.MarkFileForDeletionAsync(new FileInfo(VideoFilePath));

                if (ThumbnailFilePath != null)
                    FileDeleteHelper.MarkFileForDeletionAsync(new FileInfo(ThumbnailFilePath));
            }
            catch (Exception e)
            {
                Log.Model.Error("VideoClip.DeleteFiles(): Error deleting files.", e);
            }
        }
    }
}
