/*
 * Hosts the settings categories and switches which child settings view model is shown. Each select
 * command calls ChangeSettings. ChangeSettings records the category, points ActiveSettingsStateVM
 * at the matching child and, for any category other than Cameras, asks the camera settings to
 * close all cameras. The constructor starts on General, so that close request is already made at
 * construction. Lesson sharing visibility follows the licensed product's lessons feature through a
 * ReactiveUI property helper.
 */
using System;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System.Windows.Input;
using Splat;

namespace TelnoRen.ViewModel.Settings;

public class SettingsVM : ReactiveObject, ISettingsVM
{
    #region Private Members

    private bool _isDisposed;
    
    /// <summary>
    /// Typed as object because it holds whichever child view model the active category selects.
    /// </summary>
    private object _activeSettingsStateVM;
    private SettingsCategory _activeSettings;
    
    /// <summary>
    /// Each command is created on first read and reused afterwards.
    /// </summary>
    private ICommand _selectGeneralCommand;
    private ICommand _selectCameraCommand;
    private ICommand _selectHardwareCommand;
    private ICommand _selectScreenCommand;
    private ICommand _selectVideoCaptureCommand;
    private ICommand _selectLessonSharingCommand;

    /// <summary>
    /// Mirrors the licence feature observable and is disposed together with this instance.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _isLessonSharingVisibleProp;

    #endregion
    public SettingsVM(ICameraSettingsVM cameraSettings,
        IGeneralSettingsVM generalSettingsVM,
        IHardwareSettingsVM hardwareSettingsVM,
        IScreenSettingsVM screenSettingsVM,
        ILessonSharingSettingsVM lessonSharingSettingsVM,
        IVideoCaptureSettingsVM videoCaptureSettingsVM,
        INotificationSettingsVM notificationSettingsVM,
        ILicensedProductModel licensedProductModel)
    {
        CameraSettings = cameraSettings ?? throw new ArgumentNullException(nameof(cameraSettings));
        GeneralSettings = generalSettingsVM ?? throw new ArgumentNullException(nameof(generalSettingsVM));
        HardwareSettings = hardwareSettingsVM ?? throw new ArgumentNullException(nameof(hardwareSettingsVM));
        ScreenSettings = screenSettingsVM ?? throw new ArgumentNullException(nameof(screenSettingsVM));
        LessonSharingSettings = lessonSharingSettingsVM ?? throw new ArgumentNullException(nameof(lessonSharingSettingsVM));
        VideoCaptureSettings = videoCaptureSettingsVM ?? throw new ArgumentNullException(nameof(videoCaptureSettingsVM));
        NotificationSettings = notificationSettingsVM ?? throw new ArgumentNullException(nameof(notificationSettingsVM));
        // ToProperty subscribes to IsRecordVisible and raises change notification for
        // IsLessonSharingVisible each time the observable emits a value.
        _isLessonSharingVisibleProp = licensedProductModel.Features.Lessons.IsRecordVisible.ToProperty(this, vm => vm.IsLessonSharingVisible);
        
        // Runs after every child is assigned, because it reads GeneralSettings and CameraSettings.
        ChangeSettings(SettingsCategory.General);
    }

    #region Properties

    public SettingsCategory ActiveSettings
    {
        get => _activeSettings;
        set => this.RaiseAndSetIfChanged(ref _activeSettings, value);
    }

    public bool IsLessonSharingVisible => _isLessonSharingVisibleProp.Value;

    #endregion

    /// <summary>
    /// ActiveSettings is assigned before the switch, so an unknown category is stored and notified
    /// before the exception is thrown.
    /// </summary>
    public void ChangeSettings(SettingsCategory newSettings)
    {
        ActiveSettings = newSettings;
        switch (newSettings)
        {
            case SettingsCategory.General:
                ActiveSettingsStateVM = GeneralSettings;
                break;
            case SettingsCategory.Hardware:
                ActiveSettingsStateVM = HardwareSettings;
                break;
            case SettingsCategory.Screens:
                ActiveSettingsStateVM = ScreenSettings;
                break;
            case SettingsCategory.Cameras:
                ActiveSettingsStateVM = CameraSettings;
                break;
            case SettingsCategory.VideoSettings:
                ActiveSettingsStateVM = VideoCaptureSettings;
                break;
            case SettingsCategory.LessonSharing:
                ActiveSettingsStateVM = LessonSharingSettings;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(newSettings), newSettings, null);
        }

        if (ActiveSettings != SettingsCategory.Cameras)
        {
            // The close call is not awaited, so ChangeSettings returns before the cameras are
            // closed. The call repeats on every switch between non-camera categories.
            CameraSettings?.CloseAllCamerasAsync();
        }
    }

    public object ActiveSettingsStateVM
    {
        get => _activeSettingsStateVM;
        // The private setter means that only ChangeSettings chooses the shown view model.
        private set => this.RaiseAndSetIfChanged(ref _activeSettingsStateVM, value);
    }

    #region Commands

    /// <summary>
    /// Each select command simply forwards its category to ChangeSettings.
    /// </summary>
    public ICommand SelectGeneralCommand => _selectGeneralCommand ??= new MelraLin.WPF.VM.DelegateCommand(() =>
    {
        ChangeSettings(SettingsCategory.General);
    }); 

    public ICommand SelectScreenCommand => _selectScreenCommand ??= new MelraLin.WPF.VM.DelegateCommand(() =>
    {
        ChangeSettings(SettingsCategory.Screens);
    });

    public ICommand SelectCameraCommand => _selectCameraCommand ??= new MelraLin.WPF.VM.DelegateCommand(() =>
    {
        ChangeSettings(SettingsCategory.Cameras);
    });

    public ICommand SelectHardwareCommand => _selectHardwareCommand ??= new MelraLin.WPF.VM.DelegateCommand(() =>
    {
        ChangeSettings(SettingsCategory.Hardware);
    });

    public ICommand SelectVideoCaptureCommand => _selectVideoCaptureCommand ??= new MelraLin.WPF.VM.DelegateCommand(() =>
    {
        ChangeSettings(SettingsCategory.VideoSettings);
    });

    public ICommand SelectLessonSharingCommand => _selectLessonSharingCommand ??= new MelraLin.WPF.VM.DelegateCommand(() =>
    {
        ChangeSettings(SettingsCategory.LessonSharing);
    });

    #endregion

    public IGeneralSettingsVM GeneralSettings { get; }
    public IScreenSettingsVM ScreenSettings { get; }
    public ICameraSettingsVM CameraSettings { get; }
    public IHardwareSettingsVM HardwareSettings { get; }
    public IVideoCaptureSettingsVM VideoCaptureSettings { get; }
    public ILessonSharingSettingsVM LessonSharingSettings { get; }
    public INotificationSettingsVM NotificationSettings { get; }

    #region IDisposable

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // Only HardwareSettings and ScreenSettings are disposed here. The explicit casts throw if
        // either child does not implement IDisposable.
        try
        {
            ((IDisposable)HardwareSettings)?.Dispose();
            ((IDisposable)ScreenSettings)?.Dispose();
            _isLessonSharingVisibleProp?.Dispose();
        }
        finally
        {
            // The flag is set in finally, so a failed dispose still counts as done and later calls
            // return at once.
            _isDisposed = true;
        }
    }

    #endregion
}
