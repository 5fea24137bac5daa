/*
 * Signals an FFmpeg build whose license string does not contain LGPL; each library wrapper's
 * Initialize calls AssertLicenseSupported after its first native call.
 */
namespace MelraLin.Video.FFmpeg;

public sealed class FFmpegLicensingException : Exception
{
    public const string SupportedLicense = "LGPL";

    #region Constructors

    public FFmpegLicensingException(string message)
        : base(message)
    {
    }

    #endregion

    #region Methods

    public static void AssertLicenseSupported(string license)
    {
        // string.Contains is ordinal, so a string holding "LGPL" passes, while "lgpl" or a
        // GPL-only string fails.
        if (!license.Contains(SupportedLicense))
            throw new FFmpegLicensingException("Trying to use version that is not licensed under LGPL");
    }

    #endregion
}
