/*
 * Lesson sharing settings: an editable facility name plus sub-view-models for Google, Microsoft
 * 365 and mail accounts, lesson branding, and audio and screen capture devices.
 */
using TelnoRen.ViewModel.Interfaces.Settings.LessonSharing;
using System;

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
