using System;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Hands out one shared VideoMediaType per (format, flip, size, pixel aspect ratio); entries are never removed.
/// </summary>
public sealed class VideoMediaTypeCache {
	private static readonly Func<(VideoFormat, bool, Size, Rational), VideoMediaType> CreateFunc =
		v => new VideoMediaType(v.Item1, v.Item2, v.Item3, v.Item4);

	private readonly Func<(VideoFormat, bool, Size, Rational), VideoMediaType> _memoized = CreateFunc.ThreadsafeMemoize();

	public VideoMediaType CreateCached(VideoFormat videoFormat, bool isFlipped, Size size, Rational pixelAR = default)
		=> _memoized((videoFormat, isFlipped, size, pixelAR));
}
