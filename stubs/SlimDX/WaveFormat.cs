// Stand-in for SlimDX (SlimDX.Multimedia): the PCM wave format of a sound buffer.
namespace SlimDX.Multimedia
{
    public enum WaveFormatTag : short
    {
        Pcm = 1,
    }

    public class WaveFormat
    {
        public WaveFormatTag FormatTag { get; set; }

        public short Channels { get; set; }

        public int SamplesPerSecond { get; set; }

        public int AverageBytesPerSecond { get; set; }

        public short BlockAlignment { get; set; }

        public short BitsPerSample { get; set; }
    }
}
