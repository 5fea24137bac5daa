/*
 * Camera settings page. It holds the video sources collection, licensed and enabled camera counts,
 * and error and warning text with matching flags. A mobile camera section covers QR codes for
 * connecting and for downloading the app, and the network and USB port numbers. It also covers
 * pairing code state with the seconds remaining, a pending device's name and model, and the
 * connected device's name, model, battery and storage. Battery and storage each have warning and
 * critical flags with text. The mobile camera card can be expanded or collapsed.
 * CloseAllCamerasAsync returns a Task for callers to await.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface ICameraSettingsVM : IReactiveObject, IDisposable
{
    ReadOnlyObservableCollection<IVideoDeviceVM> VideoSources { get; }
    
    int LicensedCameras { get; }
    
    int EnabledCameras { get; }
    
    string Errors { get; }
    
    string Warnings { get; }
    
    bool HasErrors { get; }
    
    bool HasWarnings { get; }
    
    bool IsMobileCameraSupported { get; }
    
    /// <summary>
    /// WPF BitmapSource values, so a view can bind them straight to an image element.
    /// </summary>
    System.Windows.Media.Imaging.BitmapSource MobileCameraQRCode { get; }

    System.Windows.Media.Imaging.BitmapSource AppDownloadQRCode { get; }
    
    /// <summary>
    /// Both ports are settable, and ApplyPortSettingsCommand is a separate member beside them.
    /// </summary>
    int MobileCameraPort { get; set; }
    
    int MobileCameraUsbPort { get; set; }

    string ProductName { get; }

    bool HasActivePairingCode { get; }

    string ActivePairingCode { get; }

    string PendingPairingDeviceName { get; }

    string PendingPairingDeviceModel { get; }

    bool RequirePairingCode { get; set; }

    MobileCameraCardState MobileCameraCardState { get; }

    bool IsMobileCameraCardExpanded { get; set; }

    string ConnectedMobileDeviceName { get; }

    string ConnectedMobileDeviceModel { get; }

    /// <summary>
    /// Battery is a double while storage is a long, so the two figures are not on the same scale or
    /// type.
    /// </summary>
    double ConnectedMobileDeviceBattery { get; }

    long ConnectedMobileDeviceStorage { get; }

    bool IsBatteryWarning { get; }

    bool IsStorageWarning { get; }

    bool IsBatteryCritical { get; }

    bool IsStorageCritical { get; }

    string BatteryWarningText { get; }

    string StorageWarningText { get; }

    /// <summary>
    /// Read-only count of seconds for the active pairing code, shown next to HasActivePairingCode
    /// and ActivePairingCode.
    /// </summary>
    int PairingCodeRemainingSeconds { get; }

    ICommand OpenMobileCameraSettingsCommand { get; }

    ICommand ApplyPortSettingsCommand { get; }

    ICommand ToggleMobileCameraCardCommand { get; }

    ICommand InstallAppleDevicesCommand { get; }

    ICommand CheckAppleDevicesAgainCommand { get; }

    INotificationSettingsVM NotificationSettings { get; }

    Task CloseAllCamerasAsync();
}
