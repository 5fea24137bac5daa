namespace MelraLin.Video.Filtering
{
    using System.Runtime.InteropServices;
    using global::FFmpeg.AutoGen.Bindings.DllImport;
    using MelraLin.Video.Core;
    using MelraLin.Video.FFmpeg;
    using MelraLin.Video.FFmpeg.Filtering;
    using MelraLin.Video.FFmpeg.Utils;
    using global::MotionCatalyst.Logging;
    using TelnoRen.Utilities.Ref;

    public sealed record AppliedWhiteBalanceGains(
        float GainR,
        float GainG,
        float GainB);
}
