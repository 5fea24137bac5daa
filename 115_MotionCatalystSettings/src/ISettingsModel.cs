using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using MotionCatalyst.Settings.Video;
using TelnoRen.Licensing.Core;
using System.IO;

namespace MotionCatalyst.Settings
{
    /// <summary>
    /// Groups every settings file in one model. Save persists them.
    /// </summary>
    public interface ISettingsModel
    {
        DirectoryInfo SettingsDirectory { get; }

        // Settings files
        CaptureSettings Capture { get; }
        DebugSettings Debug { get; }
        GeneralSettings General { get; }
        GuiSettings Gui { get; }
        PrivacySettings Privacy { get;  }
        HardwareSettings Hardware { get; }
        LessonSettings Lesson { get; }
        MailSettings Mail { get; }
        NotificationSettings Notifications { get; }
        VideoCaptureSettings Video { get; }
        WindowSettings Windows { get; }
        DeviceLayoutSettings DeviceLayout { get; }
        MotionCaptureSettings MotionCaptureSettings { get; }

        /// <summary>Per-station role (Current Student / Opponent) for one physical station.</summary>
        StationSettings Station { get; }

        /// <summary>Station-hardware CoP calibration (Hit + Centroid x/y offsets, drifting data).</summary>
        StationCalibrationSettings StationCalibration { get; }

        void Save();
        /// <summary>
        /// Per the existing note, this must run before any login so that branding defaults are in
        /// place first.
        /// </summary>
        void SetDefaultSettingsForBranding(MotionCatalystLicense.LicenseSoftwareBranding licenseInformationBranding); //Some settings were not being correctly set in some branding cases. These are set here, before any login occurs, to make sure their is no mixup.
    }
}
