/*
 * Immutable audio description: sample rate, channel count, format, layout.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Video;

public sealed record AudioMediaType(int SampleRate, int NumChannels, AudioFormatEnum AudioFormat, ChannelLayoutEnum ChannelLayout);
