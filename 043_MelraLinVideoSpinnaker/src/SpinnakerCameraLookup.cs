using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Platform;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.Spinnaker;

/// <summary>
/// Finds a camera by the serial number it reports, instead of handing out whichever camera the
/// driver returns from a fixed-position lookup.
/// </summary>
internal static class SpinnakerCameraLookup
{
    /// <summary>
    /// The localization key and English fallback for a camera that could not be read while one was
    /// being picked.
    /// </summary>
    internal static (string Key, string Fallback) UnreadableCameraText => (
        "Capture.StartBufferingFailed.CameraDidNotAnswer",
        "A camera did not answer while the application was looking for this one. Check that all cameras are connected and powered on, then try again.");

    /// <summary>
    /// Returns the camera that reports the given serial number, or <c>null</c> when none matches.
    /// </summary>
    /// <remarks>
    /// A camera whose serial number could not be read is skipped rather than ending the search at once,
    /// so the requested camera can still be found. When it is not found and some camera could not be
    /// read, the read error is thrown instead of returning <c>null</c>.
    /// </remarks>
    public static TCamera? Find<TCamera>(
        IEnumerable<TCamera> cameras,
        Func<TCamera, string> readSerialNumber,
        string serialNumber)
        where TCamera : class
    {
        var match = FindReadable(cameras, readSerialNumber, serialNumber, out var unreadable);

        // An unreadable camera matters only when nothing matched, because the skipped camera might
        // have been the one asked for. A match found elsewhere is returned, and the read error is
        // only logged.
        if (match is null && unreadable is not null)
        {
            // Only the first read failure becomes the inner exception; later ones were logged and
            // then dropped.
            throw new VideoException(VideoErrorEnum.SpinnakerError, DescribeUnreadableCamera(), unreadable);
        }

        return match;
    }

    /// <summary>
    /// Returns the customer facing text for a camera that could not be read while one was being picked,
    /// falling back to the English copy when the lookup fails.
    /// </summary>
    private static string DescribeUnreadableCamera()
    {
        var (key, fallback) = UnreadableCameraText;

        try
        {
            return Loc.Service.GetString(key, fallback);
        }
        catch (Exception ex)
        {
            Log.Video.Debug(ex, "Could not look up the localized text for a camera that did not answer");
            return fallback;
        }
    }

    /// <summary>
    /// The first camera whose reported serial number matches, skipping cameras that could not be read.
    /// The first read failure is passed out so the caller can report it.
    /// </summary>
    private static TCamera? FindReadable<TCamera>(
        IEnumerable<TCamera> cameras,
        Func<TCamera, string> readSerialNumber,
        string serialNumber,
        out Exception? unreadable)
        where TCamera : class
    {
        unreadable = null;

        foreach (var camera in cameras)
        {
            string reported;

            try
            {
                reported = readSerialNumber(camera);
            }
            catch (Exception ex)
            {
                Log.Video.Info(ex, "Skipping a camera whose serial number could not be read");
                // Keeps the first failure and ignores later ones, and the loop goes on so a
                // readable camera can still match.
                unreadable ??= ex;
                continue;
            }

            // An ordinal, case-sensitive string comparison, so serial numbers must match exactly.
            // When several cameras report the same number, the first in enumeration order wins.
            if (reported == serialNumber)
            {
                return camera;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the camera that reports the given serial number, throwing
    /// <see cref="VideoErrorEnum.CameraNotFound"/> when there is none.
    /// Use this from code paths that must end with a camera.
    /// </summary>
    public static TCamera FindToOpen<TCamera>(
        IEnumerable<TCamera> cameras,
        Func<TCamera, string> readSerialNumber,
        string serialNumber)
        where TCamera : class
    {
        // A read failure with no match is already thrown from Find as SpinnakerError, so
        // CameraNotFound below means every camera was read and none matched, or the list was
        // empty.
        var match = Find(cameras, readSerialNumber, serialNumber);

        if (match is null)
        {
            throw new VideoException(VideoErrorEnum.CameraNotFound);
        }

        return match;
    }
}
