using MelraLin.Collect.Error;
using MelraLin.Video.PvApi.Interop;
using MelraLin.Video.Error;

namespace MelraLin.Video.PvApi.Error
{
    public static class ErrExtensions
    {
        /// <summary>
        /// Throws VideoExceptionProsilicaGigE carrying err whenever it is not ePvErrSuccess;
        /// success returns silently.
        /// </summary>
        public static void ThrowIfErrorCommand(this tErr err, string command)
        {
            if (err != tErr.ePvErrSuccess)
            {
                // The message names the command and the enum value of err.
                throw new VideoExceptionProsilicaGigE(err, $"Failed to run command {command} return value {err}");
            }
        }
    }
}
