namespace MelraLin.Video.FFmpeg;

/// <summary>
/// Named predicates over raw FFmpeg log lines - the known failure signatures a
/// caller reacts to. Matching on the raw text here avoids re-deriving
/// substrings at every call site and keeps one place to extend when FFmpeg
/// reports a new signature.
/// </summary>
public static class FFmpegLogConditions
{
    /// <summary>
    /// NVENC (<c>h264_nvenc</c> / <c>hevc_nvenc</c>) could not bind its API
    /// version because the installed NVIDIA driver is older than what the
    /// linked FFmpeg build requires.
    /// </summary>
    public static bool IsNvencDriverTooOld(string? logLine)
    {
        // An ordinal match on either of two messages, so either wording of the NVENC
        // driver-version error matches.
        return logLine is not null
               && (logLine.Contains("Driver does not support the required nvenc API version", StringComparison.Ordinal)
                   || logLine.Contains("The minimum required Nvidia driver", StringComparison.Ordinal));
    }

    /// <summary>
    /// A GPU hwdevice create failed with <c>CUDA_ERROR_PRIMARY_CONTEXT_ACTIVE</c>:
    /// cuvid's decoder retained the primary context with other flags first
    /// (or a previous job's context was never released), so FFmpeg's
    /// non-negotiable <c>cuDevicePrimaryCtxSetFlags(LMEM_RESIZE_TO_MAX)</c>
    /// call was rejected. This is a driver-level reuse conflict, not a
    /// missing-hardware condition.
    /// </summary>
    public static bool IsCudaPrimaryContextBusy(string? logLine)
    {
        // Either the summary message alone matches, or the SetFlags call name together with the
        // CUDA error code on the same line.
        return logLine is not null
               && (logLine.Contains("Primary context already active with incompatible flags", StringComparison.Ordinal)
                   || (logLine.Contains("cuDevicePrimaryCtxSetFlags", StringComparison.Ordinal)
                       && logLine.Contains("CUDA_ERROR_PRIMARY_CONTEXT_ACTIVE", StringComparison.Ordinal)));
    }
}
