/*
 * Builds the user-facing message for a failed lesson save by walking the exception's
 * inner-exception chain. Both public methods rank the causes the same way. A Win32 access-denied
 * code gives a "blocked by security software" message. A file-not-found code, or a
 * FileNotFoundException naming ffmpeg.exe or ffprobe.exe, gives a "missing from the installation"
 * message. Anything else gives a generic one. Describe also says whether a raw capture was kept,
 * while DescribeAlreadySaved assumes the recording file already exists.
 */
using System;
using System.ComponentModel;
using System.IO;
using MelraLin.Video.Branding;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;

namespace TelnoRen.Model.LessonCapture
{
    /// <summary>
    /// Turns the exception behind a "failed to save lesson" stop into a message that
    /// names what actually went wrong.
    /// </summary>
    internal static class BrandingFailureExplainer
    {
        // From winerror.h.
        private const int ErrorAccessDenied = 5;
        private const int ErrorFileNotFound = 2;

        /// <summary>
        /// Used when the branding task produced nothing. <paramref name="preservedRecordingPath"/>
        /// is the raw capture left on disk; when it is given, the message says where it was saved
        /// instead of saying that the recording could not be kept.
        /// </summary>
        public static string Describe(
            Exception exception,
            FileInfo preservedRecordingPath = null)
        {
            // Null when the chain holds no Win32Exception; null then matches neither constant
            // below, so the generic message is used.
            var win32 = FindInnermostNativeErrorCode(exception);

            // This sentence is spliced into the middle of every message below, so all three cases
            // report where the raw capture went.
            var preservedSentence = preservedRecordingPath != null
                ? $"This recording could not be finished, but the raw capture was saved to \"{preservedRecordingPath.FullName}\". Contact support so it can be turned into a lesson."
                : "This recording could not be kept.";

            // Access denied is tested first, so a chain with native code 5 gets the blocked
            // message even if it also holds a FileNotFoundException naming ffmpeg.
            if (win32 == ErrorAccessDenied)
            {
                return "A program this video needs (ffmpeg) was blocked from starting, usually by antivirus or security software. "
                     + preservedSentence
                     + " Recording again will fail the same way until the block is lifted. Check your security software's blocked-items list, allow the "
                     + ProductInformation.ProductName
                     + " install folder, then record the lesson again.";
            }

            // The second test covers a missing binary that surfaces only as a
            // FileNotFoundException, with no Win32Exception carrying code 2.
            if (win32 == ErrorFileNotFound || IndicatesMissingBinary(exception))
            {
                return "A program this video needs (ffmpeg) is missing from the installation. "
                     + preservedSentence
                     + " Repair or reinstall "
                     + ProductInformation.ProductName
                     + ", then record the lesson again.";
            }

            return "Saving the lesson failed. "
                 + preservedSentence
                 + " Record the lesson again. If this keeps happening, contact support.";
        }

        /// <summary>
        /// Used when the recording file exists but something afterwards failed, so the lesson
        /// does not appear in the lesson list yet.
        /// </summary>
        public static string DescribeAlreadySaved(Exception exception)
        {
            // Uses the same cause ranking as Describe, but without a preserved-path sentence,
            // because here the recording is known to exist.
            var win32 = FindInnermostNativeErrorCode(exception);

            if (win32 == ErrorAccessDenied)
            {
                return "A program this video needs (ffmpeg) was blocked from starting, usually by antivirus or security software. The recording itself was saved, but it could not be finished and does not appear in your lesson list yet. Contact support so it can be recovered, and check your security software's blocked-items list to avoid this next time.";
            }

            if (win32 == ErrorFileNotFound || IndicatesMissingBinary(exception))
            {
                return "A program this video needs (ffmpeg) is missing from the installation. The recording itself was saved, but it could not be finished and does not appear in your lesson list yet. Repair or reinstall "
                     + ProductInformation.ProductName
                     + ", then contact support so the recording can be recovered.";
            }

            return "Saving the lesson failed partway through. The recording itself was saved, but it does not appear in your lesson list yet. Contact support so it can be recovered.";
        }

        private static bool IndicatesMissingBinary(Exception exception)
        {
            // Walks the whole chain, so a FileNotFoundException wrapped in other exceptions still
            // counts.
            for (var current = exception; current != null; current = current.InnerException)
            {
                // Both FileName and Message are checked because either one may carry the binary
                // name; NamesFfmpegBinary returns false on null.
                if (current is System.IO.FileNotFoundException notFound
                    && (NamesFfmpegBinary(notFound.FileName) || NamesFfmpegBinary(notFound.Message)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This is a case-insensitive substring test, so a full path ending in "FFMPEG.EXE" also
        /// matches.
        /// </summary>
        private static bool NamesFfmpegBinary(string text)
            => text != null
               && (text.Contains("ffmpeg.exe", StringComparison.OrdinalIgnoreCase)
                   || text.Contains("ffprobe.exe", StringComparison.OrdinalIgnoreCase));

        private static int? FindInnermostNativeErrorCode(Exception exception)
        {
            int? code = null;

            // The loop does not stop at the first match; each Win32Exception found overwrites
            // code, so the deepest one wins. For example, an outer code 2 wrapping an inner code 5
            // returns 5.
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is System.ComponentModel.Win32Exception win32)
                {
                    code = win32.NativeErrorCode;
                }
            }

            return code;
        }
    }
}
