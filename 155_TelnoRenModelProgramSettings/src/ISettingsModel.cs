using TelnoRen.Licensing.Core;
using TelnoRen.Model.ProgramSettings.Capture;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Model.ProgramSettings.Video;

namespace TelnoRen.Model.ProgramSettings
{
    /// <summary>
    /// Groups every settings area behind one model so callers can reach each file and persist them
    /// together.
    /// </summary>
    public interface ISettingsModel
    {
        CaptureSettings Capture { get; }
        DebugSettings Debug { get; }
        GeneralSettings General { get; }
        GuiSettings Gui { get; }
        HardwareSettings Hardware { get; }
        LessonSettings Lesson { get; }
        MailSettings Mail { get; }
        NotificationSettings Notifications { get; }
        VideoCaptureSettings Video { get; }
        WindowSettings Windows { get; }
        DeviceLayoutSettings DeviceLayout { get; }
        
        /// <summary>
        /// Writes all settings areas back to storage.
        /// </summary>
        void Save();

        /// <summary>
        /// Resets values for some settings based on the license information's branding information.
        /// </summary>
        /// <param name="licenseInformationBranding">Branding expected to be sourced from the license.</param>
        void SetDefaultSettingsForBranding(MotionCatalystLicense.LicenseSoftwareBranding licenseInformationBranding);
    }
}
