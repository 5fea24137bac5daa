/*
 * A disposable sink that encodes video frames, passed as Ref handles, and audio samples at a time
 * offset, and counts how many of each it has encoded.
 */
using System;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Encoding;


public interface IVideoEncoder : IDisposable
{
    int NumEncodedVideoFrames { get; }
    int NumEncodedAudioFrames { get; }
    void EncodeVideoFrame(Ref<IVideoFrame> videoFrame, TimeSpan timeOffset, IProgress<int>? progress = null);
    void EncodeAudioSamples(IAudioFrame audioSample, TimeSpan timeOffset, IProgress<int>? progress = null);
}
