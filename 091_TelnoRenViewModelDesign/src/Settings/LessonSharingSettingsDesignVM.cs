/*
 * Builds lesson sharing settings from sample child objects. The same OAuth profile type fills both
 * the Google and Microsoft 365 slots, alongside mail, branding and audio capture samples.
 * FacilityName starts null.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Design.Settings.LessonSharing;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.LessonSharing;

namespace TelnoRen.ViewModel.Design.Settings;

public class LessonSharingSettingsDesignVM : ReactiveObject, ILessonSharingSettingsVM
{
    public LessonSharingSettingsDesignVM()
    {
        // Two separate instances of one type are assigned to properties typed IGoogleSettingsVM
        // and IMicrosoft365SettingsVM, so that type implements both interfaces.
        GoogleSettings = new OAuthLoginAndProfileInfoDesignVM();
        Microsoft365Settings = new OAuthLoginAndProfileInfoDesignVM();
        MailSettings = new MailSettingsDesignVM();
        LessonBrandingSettings = new LessonBrandingSettingsDesignVM();
        AudioScreenCaptureDevices = new AudioScreenCaptureDevicesDesignVM();
    }

    public string FacilityName { get; set; }
    public ILessonBrandingSettingsVM LessonBrandingSettings { get; }
    public IMailSettingsVM MailSettings { get; }
    public IGoogleSettingsVM GoogleSettings { get; }
    public IMicrosoft365SettingsVM Microsoft365Settings { get; }
    public IAudioScreenCaptureDevicesVM AudioScreenCaptureDevices { get; }

    public void Dispose()
    {
        // Only the audio capture child is disposed. The constructor always assigns it and it has
        // no setter, so the null check never skips the call.
        AudioScreenCaptureDevices?.Dispose();
    }
}
