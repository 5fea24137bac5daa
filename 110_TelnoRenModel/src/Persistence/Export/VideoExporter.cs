/*
 * Copies each take video with a non-blank path into a chosen directory, overwriting files of the
 * same name. Before each copy, it checks that file's size against the drive's free space. On a
 * shortfall it logs, shows an error dialog if one was given, and stops, leaving earlier copies in
 * place.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Platform;

namespace TelnoRen.Model.Persistence.Export;

public class VideoExporter
{
	public static void ExportVideo(Take take, DirectoryInfo savePath, IMessageDialogService messageDialogService = null)
	{
		foreach (MelraLin.MotionCatalyst.DomainModel.Entities.Videos.VideoClip videoClip in take.Data.Videos)
		{
			if (!string.IsNullOrWhiteSpace(videoClip.VideoFilePathAbsolute))
			{
				string destinationFilePath = savePath.FullName;
				// The name is taken after the last backslash, e.g. C:\v\clip.mp4 gives
				// "\clip.mp4", which is appended to the target directory path.
				string[] parts = videoClip.VideoFilePathAbsolute.Split('\\');
				string fileNameWithExtension = "\\" + parts[parts.Length - 1];
				destinationFilePath += fileNameWithExtension;
				long sourceFileSize = new FileInfo(videoClip.VideoFilePathAbsolute).Length;
				long availableFreeSpace = savePath.GetDrive().TotalFreeSpace;
				if (sourceFileSize > availableFreeSpace)
				{
					Log.Model.Error("Not enough space on the disk");
					messageDialogService?.ShowErrorDialog("Export error", "Insufficient free disk space in the selected export location, please free up some space and try again");
					return;
				}
				else
				{
					File.Copy(videoClip.VideoFilePathAbsolute, destinationFilePath, overwrite: true);
				}
			}
		}
	}
}
