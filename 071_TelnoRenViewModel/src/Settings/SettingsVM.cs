/*
 * Hosts the settings screen: it holds one view model per settings section, tracks which section is
 * active, and exposes that section's view model as ActiveSettingsStateVM for the view. Navigation
 * goes through ChangeSettings, reached from a lazily created command for each section, which also
 * closes cameras whenever the target is not the camera section. Lesson sharing visibility follows
 * an observable from the licensed product model through an ObservableAsPropertyHelper, which
 * Dispose releases. Construction ends by selecting the General section.
 */
using System;
using System.Windows.Input;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Settings
{
    public class SettingsVM : ReactiveObject, ISettingsVM, IEnableLogger, IDisposable
    {
        public SettingsVM(
            ICameraSettingsVM cameraSettings,
            IGeneralSettingsVM generalSettingsVM,
            IHardwareSettingsVM hardwareSettingsVM,
            ISensorPlateSettingsVM sensorPlateSettingsVM,
            IScreenSettingsVM screenSettingsVM,
            ILessonSharingSettingsVM lessonSharingSettingsVM,
            IVideoCaptureSettingsVM videoCaptureSettingsVM,
            IMotionCaptureSettingsViewVM motionCaptureSettingsViewVM,
            IAutoExportSettingsVM autoExportSettingsVM,
            INotificationSettingsVM notificationSettingsVM,
            ILicensedProductModel licensedProductModel
        )
        {
            // Each section view model is required. licensedProductModel has no such check, so a
            // null value fails when its Features are read.
            CameraSettings = cameraSettings ?? throw new ArgumentNullException(nameof(cameraSettings));
            GeneralSettings = generalSettingsVM ?? throw new ArgumentNullException(nameof(generalSettingsVM));
            HardwareSettings = hardwareSettingsVM ?? throw new ArgumentNullException(nameof(hardwareSettingsVM));
            SensorPlateSettings = sensorPlateSettingsVM ?? throw new ArgumentNullException(nameof(sensorPlateSettingsVM));
            ScreenSettings = screenSettingsVM ?? throw new ArgumentNullException(nameof(screenSettingsVM));
            LessonSharingSettings = lessonSharingSettingsVM ?? throw new ArgumentNullException(nameof(lessonSharingSettingsVM));
            VideoCaptureSettings = videoCaptureSettingsVM ?? throw new ArgumentNullException(nameof(videoCaptureSettingsVM));
            MotionCaptureSettings = motionCaptureSettingsViewVM ?? throw new ArgumentNullException(nameof(motionCaptureSettingsViewVM));
            AutoExportSettings = autoExportSettingsVM ?? throw new ArgumentNullException(nameof(autoExportSettingsVM));
            NotificationSettings = notificationSettingsVM ?? throw new ArgumentNullException(nameof(notificationSettingsVM));

            // ToProperty subscribes to the license feature and raises PropertyChanged for
            // IsLessonSharingVisible on each new value. Until the observable emits, the property
            // reads false.
            _isLessonSharingVisibleProp = licensedProductModel.Features.Lessons.IsRecordVisible
                .ToProperty(this, vm => vm.IsLessonSharingVisible);

            // Opens on General. Because that is not Cameras, construction also asks the camera
            // settings to close all cameras.
            ChangeSettings(SettingsCategory.General);
        }

        private bool _isDisposed;

        /// <summary>
        /// Assigning this directly only records the category. ActiveSettingsStateVM and camera
        /// closing change only through ChangeSettings.
        /// </summary>
        public SettingsCategory ActiveSettings
        {
            get => _activeSettings;
            set => this.RaiseAndSetIfChanged(ref _activeSettings, value);
        }

        public void ChangeSettings(SettingsCategory newSettings)
        {
            // ActiveSettings is set before the switch. A category with no case therefore throws
            // after ActiveSettings already holds it, while ActiveSettingsStateVM keeps the
            // previous page.
            ActiveSettings = newSettings;

            switch (newSettings)
            {
                case SettingsCategory.General:
                    ActiveSettingsStateVM = GeneralSettings;
                    break;
                case SettingsCategory.Hardware:
                    ActiveSettingsStateVM = HardwareSettings;
                    break;
                case SettingsCategory.SensorPlate:
                    ActiveSettingsStateVM = SensorPlateSettings;
                    break;
                case SettingsCategory.Screen:
                    ActiveSettingsStateVM = ScreenSettings;
                    break;
                case SettingsCategory.Cameras:
                    ActiveSettingsStateVM = CameraSettings;
                    break;
                case SettingsCategory.VideoCapture:
                    ActiveSettingsStateVM = VideoCaptureSettings;
                    break;
                case SettingsCategory.MotionCapture:
                    ActiveSettingsStateVM = MotionCaptureSettings;
                    break;
                case SettingsCategory.LessonSharing:
                    ActiveSettingsStateVM = LessonSharingSettings;
                    break;
                case SettingsCategory.AutoExport:
                    ActiveSettingsStateVM = AutoExportSettings;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(newSettings), newSettings, null);
            }

            // Runs on every switch to any section other than Cameras, including repeated selection
            // of the same section. The returned task is not awaited, so ChangeSettings returns
            // before the cameras are closed.
            if (ActiveSettings != SettingsCategory.Cameras)
            {
                CameraSettings?.CloseAllCamerasAsync();
            }
        }

        /// <summary>
        /// Typed as object so that section view models of unrelated interface types share one slot.
        /// Only ChangeSettings can set it.
        /// </summary>
        public object ActiveSettingsStateVM
        {
            get { return _activeSettingsStateVM; }
            private set { this.RaiseAndSetIfChanged(ref _activeSettingsStateVM, value); }
        }

        private object _activeSettingsStateVM;
        private SettingsCategory _activeSettings;

        #region Settings

        public IGeneralSettingsVM GeneralSettings { get; }
        /// <summary>
        /// Each select command is built on first read and cached in its field, so every read
        /// returns the same instance. All of these commands call ChangeSettings with a fixed
        /// category.
        /// </summary>
        public ICommand SelectGeneralCommand => _selectGeneralCommand ?? (_selectGeneralCommand = ReactiveCommand.Create(() => ChangeSettings(SettingsCategory.General)));
        private ICommand _selectGeneralCommand;

        public IScreenSettingsVM ScreenSettings { get; }
        public ICommand SelectScreenCommand => _selectScreenCommand ?? (_selectScreenCommand = ReactiveCommand.Create(() => ChangeSettings(SettingsCategory.Screen)));
        private ICommand _selectScreenCommand;

        public ICameraSettingsVM CameraSettings { get; }
        public ICommand SelectCameraCommand => _selectCameraCommand ?? (_selectCameraCommand = ReactiveCommand.Create(() => ChangeSettings(SettingsCategory.Cameras)));
        private ICommand _selectCameraCommand;

        public IHardwareSettingsVM HardwareSettings { get; }
        public ICommand SelectHardwareCommand => _selectHardwareCommand ?? (_selectHardwareCommand = ReactiveCommand.Create(() => ChangeSettings(SettingsCategory.Hardware)));
        private ICommand _selectHardwareCommand;

        public ISensorPlateSettingsVM SensorPlateSettings { get; }

        public ICommand SelectSensorPlateCommand => _selectSensorPlateCommand ?? (_selectSensorPlateCommand = ReactiveCommand.Create(() => ChangeSettings(SettingsCategory.SensorPlate)));
        private ICommand _selectSensorPlateCommand;

        public IVideoCaptureSettingsVM VideoCaptureSettings { get; }
        public ICommand SelectVideoCaptureCommand => _selectVideoCaptureCommand ?? (_selectVideoCaptureCommand = ReactiveCommand.Create(() => ChangeSettings(SettingsCategory.VideoCapture)));
        private ICommand _selectVideoCaptureCommand;

        public IMotionCaptureSettingsViewVM MotionCaptureSettings { get; }
        public ICommand SelectMotionCaptureCommand => _selectMotionCaptureCommand ?? (_selectMotionCaptureCommand = ReactiveCommand.Create(() => ChangeSettings(SettingsCategory.MotionCapture)));
        private ICommand _selectMotionCaptureCommand;

        public ILessonSharingSettingsVM LessonSharingSettings { get; }
        public ICommand SelectLessonSharingCommand => _selectLessonSharingCommand ?? (_selectLessonSharingCommand = ReactiveCommand.Create(() => ChangeSettings(SettingsCategory.LessonSharing)));
        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isLessonSharingVisibleProp;
        private ICommand _selectLessonSharingCommand;

        public IAutoExportSettingsVM AutoExportSettings { get; }
        public ICommand SelectAutoExportCommand => _selectAutoExportCommand ?? (_selectAutoExportCommand = ReactiveCommand.Create(() => ChangeSettings(SettingsCategory.AutoExport)));
        private ICommand _selectAutoExportCommand;

        /// <summary>
        /// Exposed as a property only; no case in ChangeSettings makes it the active page.
        /// </summary>
        public INotificationSettingsVM NotificationSettings { get; }

        /// <summary>
        /// Returns the helper's latest value. PropertyChanged for this property is raised by the
        /// helper, not by this getter.
        /// </summary>
        public bool IsLessonSharingVisible => _isLessonSharingVisibleProp.Value;
        #endregion

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // Only the visibility helper is disposed here, which ends its subscription to the
            // license feature; the injected section view models are not disposed. The flag is set
            // in finally, so a second call returns early.
            try
            {
                _isLessonSharingVisibleProp?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
