/*
 * Turns Pv error codes into their enum names and throws VideoExceptionProsilicaGigE for any code
 * other than ePvErrSuccess, appending that name to the caller's message after ": ".
 */
using TelnoRen.Video.Prosilica.GigE.Interop;

namespace TelnoRen.Video.Prosilica.GigE.Error
{
    public class ProsilicaGigEError
    {
        public static string GetErrorText(tErr error)
        {
            return error.ToString();
        }

        public static void ThrowExceptionForError(tErr error, string message = "")
        {
            if (error != tErr.ePvErrSuccess)
            {
                throw new VideoExceptionProsilicaGigE(error, message + ": " + ProsilicaGigEError.GetErrorText(error));
            }
        }
    }
}
