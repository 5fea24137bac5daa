/*
 * Copies each clip's video file into the chosen folder, keeping its file name and overwriting
 * files already there.
 */
using System.IO;

using TelnoRen.Model.Interfaces;


namespace TelnoRen.Model.Export
{
	public class VideoExporter
	{

		public static void ExportVideo(ITake take, string savePath)
		{
			foreach (IVideoClip clip in take.Data.Video)
			{
				string p = savePath;
				string[] split = clip.VideoFilePath.Split('\\');
				string photo = "\\" + split[split.Length - 1];

				p += photo;
				File.Copy(clip.VideoFilePath, p, true);
			}
		}

	}
}
