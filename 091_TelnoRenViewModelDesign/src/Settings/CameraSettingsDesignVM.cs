/*
 * Builds a sample camera-settings state for design views: thirteen video devices, license and
 * enabled-camera counts, and fixed error and warning texts. The constructor creates three hand-set
 * devices and ten generated ones, then wraps the list in a ReadOnlyObservableCollection. Only the
 * constructor holds the inner list, so the device set cannot change afterwards. The mobile-camera
 * members return constants that describe a hidden card with no paired or connected device. The
 * remaining members are auto-properties, empty methods or declared events.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using CameraAngleEnum = MelraLin.Collect.Core.Video.CameraAngleEnum;

namespace TelnoRen.ViewModel.Design.Settings;

public sealed class CameraSettingsDesignVM : ReactiveObject, ICameraSettingsVM
{
    public int MobileCameraPort { get; set; } = 8765;
    public int MobileCameraUsbPort { get; set; } = 8766;
    public bool RequirePairingCode { get; set; } = true;

    public CameraSettingsDesignVM()
    {
        // The first three entries cover the angle states by hand: angle not set, angle set with
        // the constructor flag false, and angle set with the flag true.
        var videoCams = new ObservableCollection<IVideoDeviceVM>
        {
            new VideoDeviceDesignVM(false)
            {
                CameraAngle = CameraAngleEnum.NotSet,
                CanBeEnabled = true,
                IsCameraAngleSet = false,
            },
            new VideoDeviceDesignVM(false)
            {
                CameraAngle = CameraAngleEnum.FaceOn,
                CanBeEnabled = true,
                IsCameraAngleSet = true,
            },
            new VideoDeviceDesignVM(true)
            {
                CameraAngle = CameraAngleEnum.FaceOn,
                CanBeEnabled = true,
                IsCameraAngleSet = true
            }
        };

        // Flags are mixed by index remainders. For i from 0 to 9, the constructor flag is true for
        // 0, 3, 6 and 9, and IsEnabled is false for exactly those indexes. IsConnected is false
        // for 0 and 5. CanBeEnabled is false for 0, 4 and 8. Device 0 therefore has all three
        // source flags false.
        for (int i = 0; i < 10; ++i)
        {
            var item = new VideoDeviceDesignVM(i % 3 == 0)
            {
                CameraAngle = Enum.GetValues<CameraAngleEnum>().GetRandomElement(),
                IsCameraAngleSet = true,
                VideoSource = new VideoSourceHalcon()
                {
                    Name = "Canon DV " + i,
                    IsConnected = i % 5 != 0,
                    IsEnabled = i % 3 != 0,
                    CanBeEnabled = i % 4 != 0
                }
            };

            videoCams.Add(item);
        }

        VideoSources = new ReadOnlyObservableCollection<IVideoDeviceVM>(videoCams);

        // These sample counts are set directly. They are not derived from the device list or its
        // IsEnabled flags.
        LicensedCameras = 3;
        EnabledCameras = 2;
        Errors = "Test error. Please install a newer version of the IDS uEye SDK, download the latest version from http://downloads.vendor.example";
        Warnings = "Test warning";
        // The flags are assigned separately from the texts, so clearing a text leaves its flag
        // true.
        HasErrors = true;
        HasWarnings = true;
    }

    public ReadOnlyObservableCollection<IVideoDeviceVM> VideoSources { get; }
    public int LicensedCameras { get; }


    #region Enable/Disable

    public int EnabledCameras { get; set; }

    public event Action<IVideoDeviceConfigDialogVM> ShowConfigDialog;

    public void Dispose() { }

    public string Errors { get; }
    public string Warnings { get; }
    public bool HasErrors { get; }
    public bool HasWarnings { get; }

    #endregion

    #region Mobile Camera

    public bool IsMobileCameraSupported => true;
    public BitmapSource MobileCameraQRCode => null;
    public BitmapSource AppDownloadQRCode => null;
    public string ProductName => "Motion Catalyst";
    public bool HasActivePairingCode => false;
    public string ActivePairingCode => null;
    public string PendingPairingDeviceName => null;
    public string PendingPairingDeviceModel => null;
    public MobileCameraCardState MobileCameraCardState => MobileCameraCardState.Hidden;
    public bool IsMobileCameraCardExpanded { get; set; }
    public string ConnectedMobileDeviceName => null;
    public string ConnectedMobileDeviceModel => null;
    public double ConnectedMobileDeviceBattery => 0;
    public long ConnectedMobileDeviceStorage => 0;
    public bool IsBatteryWarning => false;
    public bool IsStorageWarning => false;
    public bool IsBatteryCritical => false;
    public bool IsStorageCritical => false;
    public string BatteryWarningText => string.Empty;
    public string StorageWarningText => string.Empty;
    public int PairingCodeRemainingSeconds => 0;
    /// <summary>
    /// Matches PairingCodeRemainingSeconds being 0.
    /// </summary>
    public string PairingCodeRemainingFormatted => "0:00";

    public ICommand OpenMobileCameraSettingsCommand => null;
    public ICommand ApplyPortSettingsCommand => null;
    public ICommand ToggleMobileCameraCardCommand => null;
    public ICommand InstallAppleDevicesCommand => null;
    public ICommand CheckAppleDevicesAgainCommand => null;

    #endregion

    #region Notifications

    public INotificationSettingsVM NotificationSettings => null;

    #endregion


    public Task CloseAllCamerasAsync() => Task.CompletedTask;
}
