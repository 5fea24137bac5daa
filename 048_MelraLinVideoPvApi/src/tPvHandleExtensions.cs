/*
 * Extension methods that read and write named camera attributes through the PvAPI interop calls.
 * Any error code other than success becomes a VideoExceptionProsilicaGigE: reads report
 * ConfigurationQueryError, writes report ConfigurationError, and the message carries the key and,
 * for writes, the value. When the handle's LogProperties flag is set, each call also logs the key
 * and value. GetCameraTime combines a latch command with two reads to return the raw 64-bit
 * counter.
 */
using System.Diagnostics.CodeAnalysis;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Video.Core;
using MelraLin.Video.PvApi.Error;
using MelraLin.Video.PvApi.Interop;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using MotionCatalyst.Logging;

namespace MelraLin.Video.PvApi;

public static class tPvHandleExtensions
{
    /// <summary>
    /// Unlike the other setters, this one logs only after the call succeeds, so a rejected value
    /// does not appear in the log.
    /// </summary>
    private static void SetStringAttribute(this tPvHandle tPvHandle, string key, string value)
    {
        var errorCode = Pv.AttrStringSet(tPvHandle, key, value);
        if (errorCode != tErr.ePvErrSuccess)
            throw new VideoExceptionProsilicaGigE(VideoErrorEnum.ConfigurationError,
                errorCode, "tPvHandleExtensions.SetStringAttribute: could not set " + key + " to " + value);
        if (tPvHandle.LogProperties)
            Log.Video.Info($"{key} - {value}");
    }

    /// <summary>
    /// Logs only after a successful read, so the logged value is the one returned.
    /// </summary>
    public static uint GetUIntAttribute(this tPvHandle tPvHandle, string key)
    {
        tErr errorCode;
        if ((errorCode = Pv.AttrUint32Get(tPvHandle, key, out var pUint32Val)) != tErr.ePvErrSuccess)
            throw new VideoExceptionProsilicaGigE(VideoErrorEnum.ConfigurationQueryError,
                errorCode, "tPvHandleExtensions.GetUIntAttribute: could not get value of " + key);
        if (tPvHandle.LogProperties)
            Log.Video.Info($"{key} - {pUint32Val}");
        return pUint32Val;
    }

    /// <summary>
    /// Returns the minimum and maximum the API reports for the key. ProsilicaGigESettingUIntValue
    /// narrows this pair by its overrides.
    /// </summary>
    public static MinMaxValue<uint> GetUIntAttributeRange(this tPvHandle tPvHandle, string key)
    {
        tErr errorCode;
        if ((errorCode = Pv.AttrRangeUint32(tPvHandle, key, out var pMinUint32Val, out var pMaxUint32Val)) !=
            tErr.ePvErrSuccess)
            throw new VideoExceptionProsilicaGigE(VideoErrorEnum.ConfigurationQueryError,
                errorCode, "tPvHandleExtensions.GetUIntAttributeRange: could not get value of " + key);
        if (tPvHandle.LogProperties)
            Log.Video.Info($"{key} - {pMinUint32Val} - {pMaxUint32Val}");
        return new MinMaxValue<uint>(pMinUint32Val, pMaxUint32Val);
    }

    /// <summary>
    /// The enum, float and uint setters log before calling the API. The attempted value therefore
    /// appears in the log even when the camera rejects it and the method throws.
    /// </summary>
    public static void SetEnumAttribute(this tPvHandle tPvHandle, string key, string value)
    {
        if (tPvHandle.LogProperties)
            Log.Video.Info($"{key} - {value}");
        var errorCode = Pv.AttrEnumSet(tPvHandle, key, value);
        if (errorCode != tErr.ePvErrSuccess)
            throw new VideoExceptionProsilicaGigE(VideoErrorEnum.ConfigurationError,
                errorCode, "tPvHandleExtensions.SetEnumAttribute: could not set " + key + " to " + value);
    }

    public static void SetFloatAttribute(this tPvHandle tPvHandle, string key, float value)
    {
        if (tPvHandle.LogProperties)
            Log.Video.Info($"{key} - {value}");
        var errorCode = Pv.AttrFloat32Set(tPvHandle, key, value);
        if (errorCode != tErr.ePvErrSuccess)
            throw new VideoExceptionProsilicaGigE(VideoErrorEnum.ConfigurationError,
                errorCode, $"tPvHandleExtensions.SetFloatAttribute: could not set {key} to {value}");
    }

    public static void SetUIntAttribute(this tPvHandle tPvHandle, string key, uint value)
    {
        if (tPvHandle.LogProperties)
            Log.Video.Info($"{key} - {value}");
        var errorCode = Pv.AttrUint32Set(tPvHandle, key, value);
        if (errorCode != tErr.ePvErrSuccess)
            throw new VideoExceptionProsilicaGigE(VideoErrorEnum.ConfigurationError,
                errorCode, $"tPvHandleExtensions.SetUIntAttribute: could not set {key} to {value}");
    }

    /// <summary>
    /// Follows the same error and logging pattern as the other getters, for boolean attributes.
    /// </summary>
    private static bool GetBoolAttribute(this tPvHandle tPvHandle, string key)
    {
        tErr errorCode;
        if ((errorCode = Pv.AttrBooleanGet(tPvHandle, key, out var pBoolVal)) != tErr.ePvErrSuccess)
            throw new VideoExceptionProsilicaGigE(VideoErrorEnum.ConfigurationQueryError,
                errorCode, "tPvHandleExtensions.GetBoolAttribute: could not get value of " + key);
        if (tPvHandle.LogProperties)
            Log.Video.Info($"{key} - {pBoolVal}");
        return pBoolVal;
    }

    /// <summary>
    /// Latches the camera time, then reads Lo and Hi from the same latched value.
    /// </summary>
    public static long GetCameraTime(this tPvHandle tPvHandle)
    {
        tErr errorCode;
        // A failure in any of the three steps throws with the same message, so only the error code
        // in the exception tells them apart.
        if ((errorCode = Pv.CommandRun(tPvHandle, "TimeStampValueLatch")) != tErr.ePvErrSuccess)
            throw new VideoExceptionProsilicaGigE(VideoErrorEnum.ConfigurationQueryError, errorCode,
                "tPvHandleExtensions.GetCameraTime() failed");
        if ((errorCode = Pv.AttrUint32Get(tPvHandle, "TimeStampValueLo", out var pUint32Val1)) !=
            tErr.ePvErrSuccess)
            throw new VideoExceptionProsilicaGigE(VideoErrorEnum.ConfigurationQueryError, errorCode,
                "tPvHandleExtensions.GetCameraTime() failed");
        if ((errorCode = Pv.AttrUint32Get(tPvHandle, "TimeStampValueHi", out var pUint32Val2)) !=
            tErr.ePvErrSuccess)
            throw new VideoExceptionProsilicaGigE(VideoErrorEnum.ConfigurationQueryError, errorCode,
                "tPvHandleExtensions.GetCameraTime() failed");
        // The result is in raw counter units, not time: Hi 1 and Lo 5 give 4294967301, and
        // ProsilicaUtils.ParseCameraTimeHiLo would divide such a count by the frequency to get
        // seconds.
        return ((long)pUint32Val2 << 32) + pUint32Val1;
    }

    /// <summary>
    /// ProsilicaGigESettingFloatValue.Value reads through this method directly, so that getter
    /// throws on a failed read instead of logging it.
    /// </summary>
    public static float GetFloatAttribute(this tPvHandle tPvHandle, string key)
    {
        tErr errorCode;
        if ((errorCode = Pv.AttrFloat32Get(tPvHandle, key, out var pFloat32Val)) != tErr.ePvErrSuccess)
            throw new VideoExceptionProsilicaGigE(VideoErrorEnum.ConfigurationQueryError,
                errorCode, "tPvHandleExtensions.GetFloatAttribute: could not get value of " + key);
        if (tPvHandle.LogProperties)
            Log.Video.Info($"{key} - {pFloat32Val}");
        return pFloat32Val;
    }
}
