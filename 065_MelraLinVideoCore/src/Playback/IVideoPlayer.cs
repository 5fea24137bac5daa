using System.Runtime.InteropServices;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.TimeLine;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;

namespace MelraLin.Video.Core.Playback;

public interface IVideoPlayer : IDisposable
{
	/// <summary>
	/// Returns the time duration of the video.  Returns TimeSpan.Zero if unknown.
	/// </summary>
	TimeSpan Duration { get; }

	/// <summary>
	/// Returns the width and height of the video frame.
	/// </summary>
	Rational Resolution { get; }

	/// <summary>
	/// Maps frame index to time; SortedDictionary keeps keys in order for range lookups.
	/// </summary>
	SortedDictionary<int, long> FrameToTime { get; }

	/// <summary>
	/// Reverse map from time to frame index.
	/// </summary>
	SortedDictionary<long, int> TimeToFrame { get; }

	/// <summary>
	/// This method returns a new Video Frame Source, which contains the closest video frame to the
	/// parameter time.  Call Dispose when done with the frame object.
	/// </summary>
	/// <param name="time">TimeInterval of the desired video frame relative from the start of the
	/// media file.</param>
	/// <returns>Returns a VideoFrameSource object contains the desired frame, or else null if
	/// no frame can be found or synthesized from the parameters.</returns>
	Ref<IVideoFrame>? GetFrameClosest( TimeSpan time, VideoPlayerTransforms playerTransforms = new() );

	/// <summary>
	/// Same lookup as GetFrameClosest but returns the image alone and reports its frame metadata
	/// through out parameters; may return null.
	/// </summary>
	Ref<NativeImage>? GetImageClosest
	(
		TimeSpan time,
		VideoPlayerTransforms playerTransforms,
		out TimeSpan mediaTimeStart,
		out TimeSpan mediaTimeEnd,
		out ImageProcessingTransforms? processingTransforms,
		out InterlaceOptions interlaced
	);

	/// <summary>
	/// Decodes the video file in it's entirety, and caches all the frames in memory. 
	/// </summary>
	void Load( IProgress<double> progress = null!, CancellationToken cancellationToken = default );

	/// <summary>
	/// Auto layout lets the runtime reorder fields because this struct is not passed to native
	/// code.
	/// </summary>
	[StructLayout( LayoutKind.Auto )]
	public record struct VideoPlayerTransforms
	(
		int Rotation,
		bool Flip,
		bool Mirror
	);
}
