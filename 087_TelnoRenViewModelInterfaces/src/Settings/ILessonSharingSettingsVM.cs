/*
 * Declares the lesson sharing settings view model. It has a settable facility name and get-only
 * child view models for Google, Microsoft 365 and mail, lesson branding, and audio and screen
 * capture devices.
 */
using TelnoRen.ViewModel.Interfaces.Settings.LessonSharing;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface ILessonSharingSettingsVM : IDisposable
{
    string FacilityName { get; set; }
    IGoogleSettingsVM GoogleSettings { get; }
    IMicrosoft365SettingsVM Microsoft365Settings { get; }
    IMailSettingsVM MailSettings { get; }
    ILessonBrandingSettingsVM LessonBrandingSettings { get; }
    IAudioScreenCaptureDevicesVM AudioScreenCaptureDevices { get; }
}
