/*
 * Declares the settings screen view model. It has a child view model for each category, and every
 * category except NotificationSettings has a matching Select command. The current page is held as
 * a settable ActiveSettings category and an object-typed ActiveSettingsStateVM, and ChangeSettings
 * takes a SettingsCategory.
 */
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Messages;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface ISettingsVM : IReactiveObject, IDisposable
{
    ICameraSettingsVM CameraSettings { get; }
    ICommand SelectCameraCommand { get; }
    IGeneralSettingsVM GeneralSettings { get; }
    ICommand SelectGeneralCommand { get; }
    IHardwareSettingsVM HardwareSettings { get; }
    ICommand SelectHardwareCommand { get; }
    IScreenSettingsVM ScreenSettings { get; }
    ICommand SelectScreenCommand { get; }
    IVideoCaptureSettingsVM VideoCaptureSettings { get; }
    ICommand SelectVideoCaptureCommand { get; }
    ILessonSharingSettingsVM LessonSharingSettings { get; }
    ICommand SelectLessonSharingCommand { get; }
    INotificationSettingsVM NotificationSettings { get; }

    /// <summary>
    /// Takes the target category directly, for callers that do not go through a Select command.
    /// </summary>
    void ChangeSettings(SettingsCategory newSettings);

    /// <summary>
    /// Typed as object, so any category's view model can be the active page.
    /// </summary>
    object ActiveSettingsStateVM { get; }
    SettingsCategory ActiveSettings { get; set; }
    bool IsLessonSharingVisible { get; }
}
