/*
 * Wraps a DirectShow device or a video file as a VideoSource, and every constructor leaves an
 * empty DirectShow settings object attached.
 */
using System.IO;

namespace TelnoRen.Video.Interfaces
{
    public class VideoSourceDirectShow : VideoSource
    {
		public VideoSourceDirectShow()
		{
			Type = VideoSourceType.DirectShow;
			SettingsDirectShow = new VideoSourceSettingsDirectShow();
		}

		public VideoSourceDirectShow(string monikerString, string s)
			: base(VideoSourceType.DirectShow, monikerString, s)
		{
			Type = VideoSourceType.DirectShow;
			SettingsDirectShow = new VideoSourceSettingsDirectShow();
		}

		/// <example>
		/// new VideoSourceDirectShow(new FileInfo(tbxVideoFileName.Text));
		/// </example>
		public VideoSourceDirectShow(FileInfo file)
			: this()
		{
			// Overrides the DirectShow type set by this(), so a file source keeps its DirectShow
			// settings but reports File.
			Type = VideoSourceType.File;
			Name = file.Name;
			Originalname = file.Name;
			Identifier = file.FullName;
			OriginalSourceType = VideoSourceType.Unknown;
		}

        public VideoSourceSettingsDirectShow SettingsDirectShow { get; set; }

		public static VideoSourceDirectShow CreateDV(string monikerString, string s)
		{
			// The initializer runs after the constructor, replacing its DirectShow type with DV.
			return new VideoSourceDirectShow(monikerString, s) {Type = VideoSourceType.DV};
		}
    }
}
