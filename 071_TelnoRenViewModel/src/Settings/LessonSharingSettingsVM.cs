/*
 * Gathers the lesson-sharing settings view models for the UI: branding, Google, Microsoft 365,
 * mail and audio screen-capture devices, plus an editable facility name kept in the general
 * settings. The cloud and mail view models are injected. The branding and audio-device view models
 * are built here from sections of the settings model.
 */
using System.Runtime.CompilerServices;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using ReactiveUI;
using MotionCatalyst.Settings;
using TelnoRen.Model.Hardware.Audio;
using TelnoRen.Model.Interfaces;
using TelnoRen.Installation.Info;
using TelnoRen.ViewModel.Interfaces.Settings.LessonSharing;
using TelnoRen.ViewModel.Settings.LessonSharing;
using TelnoRen.Utilities.Threads;

namespace TelnoRen.ViewModel.Settings
{
    public class LessonSharingSettingsVM : ReactiveObject, ILessonSharingSettingsVM
    {
        /// <summary>
        /// The private init lets only the constructor assign it, through RaiseAndSetIfChanged;
        /// after construction it cannot change.
        /// </summary>
        public ILessonBrandingSettingsVM LessonBrandingSettings { get => _lessonBrandingSettings; private init => this.RaiseAndSetIfChanged(ref _lessonBrandingSettings, value); }

        public IGoogleSettingsVM GoogleSettings { get; }
        public IMicrosoft365SettingsVM Microsoft365Settings { get; }
        public IMailSettingsVM MailSettings { get; }

        public IAudioScreenCaptureDevicesVM AudioScreenCaptureDevices { get; }


        private readonly ILessonBrandingSettingsVM _lessonBrandingSettings;

        /// <summary>
        /// The getter reads the general settings directly, while the setter notifies through the
        /// local field and persists the value, so the displayed name follows the stored one.
        /// </summary>
        public string? FacilityName { get => _generalSettings.FacilityName; set
            {
                this.RaiseAndSetIfChanged(ref _facilityName, value); 
                _generalSettings.UpdateAndSaveIfNeeded(v => v.FacilityName, value);
            } }
        
        private string? _facilityName;

        private readonly MotionCatalyst.Settings.Program.GeneralSettings _generalSettings;

        public LessonSharingSettingsVM(MotionCatalyst.Settings.ISettingsModel settingsModel,
            ILicensedProductModel productModel,
            IGoogleSettingsVM googleSettingsVM,
            IMicrosoft365SettingsVM microsoft365SettingsVM,
            IMailSettingsVM mailSettingsVM,
            IApplicationPaths applicationPaths,
            IAudioDevicesModel audioDevicesModel)
        {
            MailSettings = mailSettingsVM;
            GoogleSettings = googleSettingsVM;
            Microsoft365Settings = microsoft365SettingsVM;

            LessonBrandingSettings = new LessonBrandingSettingsVM(settingsModel.Lesson, productModel, applicationPaths);

            _generalSettings = settingsModel.General;
            // Created here rather than injected, so this class is responsible for releasing it in
            // Dispose.
            AudioScreenCaptureDevices = new AudioScreenCaptureDevicesVM(settingsModel.Hardware, audioDevicesModel, ThreadingDiscipline.Instance.MainUiThreadScheduler);
        }

        

        /// <summary>
        /// Releases the audio-devices view model created in the constructor.
        /// </summary>
        public void Dispose()
        {
            AudioScreenCaptureDevices?.Dispose();
        }
    }
}
