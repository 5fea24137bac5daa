namespace TelnoRen.Video.IDS
{
  using System;
  using TelnoRen.Model.ProgramSettings.Program;
  using TelnoRen.Services.Logging;
  using TelnoRen.Utilities;
  using TelnoRen.Video.Common;
  using TelnoRen.Video.IDS.Interop;
  using VideoException = MelraLin.Video.Common.VideoException;

  /// <summary>
  /// Loads the uEye driver once per process and reports whether it can be used; the state is shared
  /// by every caller.
  /// </summary>
  public static class UEyeInitialize
  {
    #region Private fields

    private static bool _initialized = false;
    private static bool _failed = false;

    #endregion Private fields

    #region Public properties

    public static string Error { get; set; }

    /// <summary>
    /// The general settings whose UseIDSUeyeCameras switch gates loading; defaults until the program hands in the loaded ones.
    /// </summary>
    public static GeneralSettings GeneralSettings { get; set; } = new GeneralSettings();

    #endregion Public properties

    #region Public methods

    public static bool Initialize()
    {
      if (GeneralSettings.UseIDSUeyeCameras)
      {
        // A failed native load is never retried, but a driver that is too old is checked again on
        // each call.
        if (!_initialized && !_failed)
        {
          try
          {
            // do the native dll load here
            try
            {
              NativeLibLoader.LoadFromStandardPath(@"UEye\ueye_api.dll");
              Log.Video.Info("UEyeInitialize: Loaded native dlls");
            }
            catch (Exception ex)
            {
              _failed = true;
              // This is caught by the outer handler below, so Initialize returns false instead of
              // throwing.
              throw new VideoException("Failed to load native dlls", ex);
            }

            int version = uEye.is_GetDLLVersion();
            // The packed version holds major in the top byte, minor in the next byte and a build
            // number in the low 16 bits. For example, 0x04500012 gives 4, 80 and 18, logged as
            // "4.80.0018".
            int major = (version >> 24) & 0xFF;
            int minor = (version >> 16) & 0xFF;
            int yearday = version & 0xFFFF;

            var sVersion = string.Format("{0}.{1:00}.{2:0000}", major, minor, yearday);
            Log.Video.InfoFormat("UEyeInitialize: uEye DLL version: {0}", sVersion);

            // First make sure we have this version, so the camera will not fail to open if we don't have the right version of uEye.
            if (major < 4) // IDS SDK Versions go by a weird version styling; look here for more info http://en.ids-imaging.us/IMG/pdf/FAQ_eng.pdf
            {
              // Callers should read Error when this returns false because the version is below 4.
              _initialized = false;
              Error = "Please install a newer version of the IDS uEye SDK, download the latest version from www.ueyesetup.com";
              Log.Video.Error(Error);
            }
            else
            {
              _initialized = true;
            }
            // If we attempt to open the camera at this point the API would crash since it can't find properly what it desires so instead we are going manage and warn the customer the best we can.
          }
          catch (Exception ex)
          {
            Log.Video.ErrorFormat("UEyeInitialize.Initialize() failed: \n" + ex);
          }
        }
      }

      // With uEye support turned off in settings, this returns the earlier result, which is false
      // unless an earlier call succeeded.
      return _initialized;
    }

    #endregion Public methods
  }
}
