// Stand-in for FFmpeg.AutoGen.Bindings.DllImport (FFmpeg bindings through DllImport): the libswscale
// scaler flags the code names, handed on to the served FFmpeg.AutoGen package.
// ReSharper disable InconsistentNaming

namespace FFmpeg.AutoGen.Bindings.DllImport
{
    public static class swscale
    {
        public const int SWS_AREA = global::FFmpeg.AutoGen.ffmpeg.SWS_AREA;
        public const int SWS_BICUBIC = global::FFmpeg.AutoGen.ffmpeg.SWS_BICUBIC;
        public const int SWS_BILINEAR = global::FFmpeg.AutoGen.ffmpeg.SWS_BILINEAR;
        public const int SWS_LANCZOS = global::FFmpeg.AutoGen.ffmpeg.SWS_LANCZOS;
        public const int SWS_POINT = global::FFmpeg.AutoGen.ffmpeg.SWS_POINT;
    }
}
