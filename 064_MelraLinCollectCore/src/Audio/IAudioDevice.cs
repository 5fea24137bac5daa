/*
 * Declares an audio device and its streamer. Start takes a callback that receives spans of 16-bit
 * samples with a timestamp and returns an IDisposable handle, while Config describes the sample
 * layout.
 */
using System;

namespace MelraLin.Collect.Core.Audio {
    public delegate void AudioSamplesCallback(ReadOnlySpan<short> samples, TimeSpan timestamp);

    public interface IAudioDevice : IHardwareDevice<AudioDeviceIdentifier, AudioDeviceAddress>, IEquatable<IAudioDevice> {
        string               Name     { get; }
        IObservable<string>  Error    { get; }
        IAudioDeviceStreamer Streamer { get; }
    }

    public interface IAudioDeviceStreamer : IDisposable {
        AudioDeviceAddress    Address    { get; }
        AudioDeviceIdentifier Identifier { get; }
        string                Name       { get; }

        IDisposable Start(AudioSamplesCallback callback);

        SampleConfig Config { get; }
    }
}
