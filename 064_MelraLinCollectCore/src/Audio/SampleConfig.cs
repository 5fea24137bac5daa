/*
 * Derives the audio format values once in the constructor and keeps them in readonly fields.
 */
namespace MelraLin.Collect.Core.Audio {
    //<summary>
    //Tells how to parse the received samples
    //</summary>
    public sealed record SampleConfig {
        public readonly int BitsPerSample;
        public readonly int BufferSampleCount;
        public readonly int BytesPerSample;
        public readonly int Channels;
        public readonly int MaxSampleVolume;
        public readonly long SamplePeriodTicks;
        public readonly int SampleRate;

        public SampleConfig(int sampleRate, int channels, int bitsPerSample, int maxSampleVolume) {
            // Integer division: 16 bits give 2 bytes, and 12 bits give 1.
            var bytesPerSample = bitsPerSample / 8;

            SampleRate = sampleRate;
            Channels = channels;
            BitsPerSample = bitsPerSample;
            MaxSampleVolume = maxSampleVolume;

            BytesPerSample = bytesPerSample;
            // Sample rate times bytes per sample, for example 48000 Hz at 2 bytes gives 96000.
            BufferSampleCount = sampleRate * bytesPerSample;

            // A tick is 100 ns, so one millisecond is 10,000 ticks: at 48000 Hz, 1000/48000 ms ×
            // 1e4 ≈ 208.3, truncated to 208 ticks per sample.
            SamplePeriodTicks = (long) ((1000.0 / sampleRate) * 1e4);
        }
    }
}
