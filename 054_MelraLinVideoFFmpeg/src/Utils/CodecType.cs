/*
 * Names stream codec kinds; Unknown, listed first, is the default value.
 */
namespace MelraLin.Video.FFmpeg.Utils
{
	public enum CodecType
	{
		Unknown,
		Video,
		Audio,
		Data,
		Subtitle,
		Attachment
	}

}
