// Stand-in for Managed DirectX 1.1 DirectSound (Microsoft.DirectX.DirectSound.dll): the PCM wave format of a buffer.
namespace Microsoft.DirectX.DirectSound
{
    public enum WaveFormatTag : short
    {
        Pcm = 1,
    }

    public struct WaveFormat
    {
        public WaveFormatTag FormatTag { get; set; }

        public short Channels { get; set; }

        public int SamplesPerSecond { get; set; }

        public int AverageBytesPerSecond { get; set; }

        public short BlockAlign { get; set; }

        public short BitsPerSample { get; set; }
    }
}
