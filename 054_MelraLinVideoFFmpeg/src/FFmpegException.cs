/*
 * Represents an FFmpeg failure built either from an error code, whose message text comes from
 * av_strerror, or from a function name alone. Each constructor stores its values as properties and
 * in the exception data. IsDiskFull lets callers treat the no-space code separately. ToString
 * appends the code and function to the standard description.
 */
namespace MelraLin.Video.FFmpeg;

using System.Runtime.InteropServices;
using MelraLin.Utils.Extensions;
using global::MotionCatalyst.Logging;
using global::FFmpeg.AutoGen.Bindings.DllImport;

public sealed class FFmpegException : Exception, IDiskFullIndicator
{
    public const int NoSpaceLeftOnDeviceErrorCode = -28;

    #region Constructors

    public FFmpegException(int err)
        : base(GetFFmpegErrorMsg(err))
    {
        FFmpegErrorCode = err;
        this.AddData(FFmpegErrorCode, "FFmpegErrorCode");
    }

    /// <summary>
    /// Chains to the code-only constructor, so the message is still the av_strerror text and the
    /// function name appears only in data, the property and ToString.
    /// </summary>
    public FFmpegException(int err, string function)
        : this(err)
    {
        FFmpegFunction = function;
        this.AddData(FFmpegFunction, "FFmpegFunction");
    }

    /// <summary>
    /// Leaves FFmpegErrorCode at 0, so IsDiskFull is false for exceptions built this way.
    /// </summary>
    public FFmpegException(string function)
        : base($"FFmpeg function failed: {function}")
    {
        FFmpegFunction = function;
        this.AddData(FFmpegFunction, "FFmpegFunction");
    }

    #endregion

    #region Properties and Indexers

    /// <summary>
    /// FFMpeg Error Code if one exists
    /// <para>
    /// 0 if not error code is provided
    /// </para>
    /// </summary>
    public int FFmpegErrorCode { get; private set; }

    public bool IsDiskFull => FFmpegErrorCode == NoSpaceLeftOnDeviceErrorCode;

    public string FFmpegFunction { get; private set; }

    #endregion

    #region Methods

    public override string ToString()
    {
        return this.ExceptionToString(description =>
        {
            description.AppendFormat(@", FFMpeg Error={0}, FFMpeg Function='{1}'", FFmpegErrorCode, FFmpegFunction);
        });
    }

    /// <summary>
    /// av_strerror writes the message into a 1024-byte stack buffer, which is read as an ANSI
    /// string before the method returns and the buffer goes away.
    /// </summary>
    public static unsafe string GetFFmpegErrorMsg(int err)
    {
        const int errMsgSize = 1024;

        byte* errMsg = stackalloc byte[errMsgSize];

        ffmpeg.av_strerror(err, errMsg, errMsgSize);

        return Marshal.PtrToStringAnsi((IntPtr)errMsg)!;
    }

    #endregion
}
