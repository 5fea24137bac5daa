using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Encoding;
using MelraLin.Video.FFmpeg.Interop;
using MotionCatalyst.Logging;

namespace MelraLin.Video.FFmpeg.Encoder;

public sealed unsafe class FFEncoderCodecContextVideo : FFEncoderCodecContext, IDisposable
{
    /// <summary>
    /// Odd sizes grow by one, e.g. 1921x1081 becomes 1922x1082. Even sizes are unchanged.
    /// </summary>
    private static MelraLin.Utils.Types.Size RoundUpToEven(MelraLin.Utils.Types.Size size)
        => new(size.Width + size.Width % 2, size.Height + size.Height % 2);

    /// <summary>
    /// Fail loudly when an NVENC hardware encoder was handed frames below its minimum supported size,
    /// so an unsupported frame is never handed to the driver at all.
    /// </summary>
    internal static void ThrowIfFrameBelowHardwareMinimum(string codecName, MelraLin.Utils.Types.Size frameSize, MelraLin.Utils.Types.Size minimum)
    {
        // Only NVENC codecs are checked. Other encoders pass any size.
        if (!HardwareEncoderCodecs.IsNvenc(codecName))
        {
            return;
        }

        if (!HardwareEncoderCodecs.IsBelowMinimumFrameSize(frameSize, minimum))
        {
            return;
        }

        throw new VideoException($"Frame {frameSize.Width}x{frameSize.Height} is below the minimum frame size {minimum.Width}x{minimum.Height} of encoder '{codecName}'")
            .MarkEncoderFailureReason(EncoderFailureReason.FrameSizeBelowEncoderMinimum);
    }

    /// <summary>
    /// A Quick Sync encoder takes CPU pixels and may not be handed any hardware context.
    /// Any such context reaching a QSV profile means the wrong hardware context
    /// was resolved for the codec, and the QSV open call then fails on it.
    /// </summary>
    internal static void ThrowIfHardwareContextIsWrongForCodec(string codecName, bool hasDeviceContext, bool hasFramesContext, bool hasHwaccelContext)
    {
        if (!HardwareEncoderCodecs.IsQsv(codecName))
        {
            return;
        }

        // Passes only when none of the three contexts is set. Any single one makes it throw.
        if (!hasDeviceContext && !hasFramesContext && !hasHwaccelContext)
        {
            return;
        }

        throw new InvalidOperationException(
            $"Encoder '{codecName}' was given a hardware context the Quick Sync encoder cannot read " +
            $"(hw_device_ctx={hasDeviceContext}, hw_frames_ctx={hasFramesContext}, " +
            $"hwaccel_context={hasHwaccelContext}). Quick Sync profiles take CPU pixels and let " +
            $"FFmpeg open its own Quick Sync session.");
    }

    /// <summary>
    /// The driver's own statement that the installed driver is too old and has capped the
    /// NVENC frame dimensions. Captured from the FFmpeg log so the failure names the cause
    /// instead of reporting only the generic open error that follows it.
    /// </summary>
    internal static IEnumerable<string> GetRecentNvencDriverLogs()
    {
        lock (libavutil.RecentLogEntries)
        {
            // Copied to a list under the lock, so the caller enumerates a snapshot.
            return libavutil.RecentLogEntries.Where(FFmpegLogConditions.IsNvencDriverTooOld).ToList();
        }
    }
}
