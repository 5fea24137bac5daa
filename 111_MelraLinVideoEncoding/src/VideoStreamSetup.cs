/*
 * Pairs a video stream's media type with its time base.
 */
using MelraLin.Video.Core;

namespace MelraLin.Video.Encoding;

public sealed record VideoStreamSetup(ImageMediaType MediaType, TimeBaseConfig TimeBase);
