/*
 * Carries one serialized video take: the encoded file via the base type, the source it came from,
 * and newline-joined per-frame timestamp ticks.
 */
using System.IO;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.Model.Capture
{
	internal sealed class TakeSerializedDataFileVideo(FileInfo file, VideoSource videoSource, string timeStampsFileData) : TakeSerializedDataFile(file)
	{
		public VideoSource VideoSource { get; } = videoSource;
		public string TimeStampsFileData { get; } = timeStampsFileData;
	}
}
