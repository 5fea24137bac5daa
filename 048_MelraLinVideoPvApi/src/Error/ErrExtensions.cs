/*
 * Converts any tErr other than ePvErrSuccess into an exception that names the failed command.
 */
using MelraLin.Video.PvApi.Interop;

namespace MelraLin.Video.PvApi.Error
{
    public static class ErrExtensions
    {
        public static void ThrowIfErrorCommand(this tErr err, string command)
        {
            if (err != tErr.ePvErrSuccess)
            {
                // The exception keeps the raw error code as well as the message.
                throw new VideoExceptionProsilicaGigE($"Failed to run command {command} return value {err}", err);
            }
        }
    }
}
