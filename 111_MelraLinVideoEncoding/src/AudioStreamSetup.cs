/*
 * Immutable record pairing an audio stream's media type with its time base configuration, compared
 * by value.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using System.Text;

namespace MelraLin.Video.Encoding;

public sealed record AudioStreamSetup(AudioMediaType MediaType, TimeBaseConfig TimeBase);
