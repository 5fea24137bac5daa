namespace TelnoRen.Video.FFmpeg.Interop.avformat
{
    using System;
    using System.Runtime.InteropServices;
    using TelnoRen.Video.FFmpeg.Interop.avutil;

    public static partial class libavformat
    {
        /// <summary>
        /// Codec id / container tag pair of a tag table; the tables are private to the native
        /// library and only handled through a pointer.
        /// </summary>
        public struct AVCodecTag
        {
        }

        /// <summary>
        /// Metadata key conversion table of a format; private to the native library and only
        /// handled through a pointer.
        /// </summary>
        public struct AVMetadataConv
        {
        }

        /// <summary>
        /// Parameters for opening an input (the older avformat API).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        public struct AVFormatParameters
        {
            public libavutil.AVRational time_base;
            public int sample_rate;
            public int channels;
            public int width;
            public int height;
            public int pix_fmt;
            public int channel;
            public IntPtr standard;
            public int mpeg2ts_raw;
        }
    }
}
