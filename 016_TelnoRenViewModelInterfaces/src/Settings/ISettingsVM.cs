/*
 * Settings root. Each category view model is paired with a Select command, except
 * NotificationSettings, which has none. A SettingsCategory is chosen through ChangeSettings or the
 * settable ActiveSettings. ActiveSettingsStateVM is typed as object, so any category view model
 * fits. IsLessonSharingVisible is read-only.
 */
using System;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface ISettingsVM : IReactiveObject, IDisposable
{
    ICameraSettingsVM CameraSettings { get; }
    ICommand SelectCameraCommand { get; }

    IGeneralSettingsVM GeneralSettings { get; }
    ICommand SelectGeneralCommand { get; }

    IHardwareSettingsVM HardwareSettings { get; }
    ICommand SelectHardwareCommand { get; }

    ISensorPlateSettingsVM SensorPlateSettings { get; }
    ICommand SelectSensorPlateCommand { get; }

    IScreenSettingsVM ScreenSettings { get; }
    ICommand SelectScreenCommand { get; }

    IVideoCaptureSettingsVM VideoCaptureSettings { get; }
    ICommand SelectVideoCaptureCommand { get; }

    IMotionCaptureSettingsViewVM MotionCaptureSettings { get; }
    ICommand SelectMotionCaptureCommand { get; }

    ILessonSharingSettingsVM LessonSharingSettings { get; }
    ICommand SelectLessonSharingCommand { get; }

    IAutoExportSettingsVM AutoExportSettings { get; }
    ICommand SelectAutoExportCommand { get; }

    INotificationSettingsVM NotificationSettings { get; }

    /// <summary>
    /// ChangeSettings and the ActiveSettings setter both take a SettingsCategory; the interface
    /// leaves it to the implementation to keep them consistent.
    /// </summary>
    void ChangeSettings(SettingsCategory newSettings);
    object ActiveSettingsStateVM { get; }
    SettingsCategory ActiveSettings { get; set; }

    bool IsLessonSharingVisible { get; }
}
