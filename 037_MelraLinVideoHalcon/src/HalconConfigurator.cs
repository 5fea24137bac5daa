/*
 * Keeps two observable configurators for one frame grabber. The open configurator is rebuilt from
 * deserialized open settings whenever a serializer is assigned. The device configurator exists
 * only between NotifyOpened and the disposal of the handle it returns. The serialize and
 * deserialize methods pass settings through the assigned serializer and need one to be set.
 */
using System.Reactive.Disposables;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Settings;

namespace MelraLin.Video.Halcon;

/// <summary>
///     Configurator for the open and device settings of a Halcon frame grabber
/// </summary>
public sealed class HalconConfigurator : IVideoSourceConfigurator, IDisposable
{
    private readonly HalconFrameGrabberBase _frameGrabber;
    private readonly ObservableProperty<HalconDeviceConfigurator?> _deviceConfig = new(null);
    private readonly ObservableProperty<HalconOpenConfigurator?> _openConfig = new(null);

    private bool _isDisposed;
    private IHalconSettingSerializer? _settingSerializer;

    public HalconConfigurator(HalconFrameGrabberBase frameGrabber)
    {
        _frameGrabber = frameGrabber ?? throw new ArgumentNullException(nameof(frameGrabber));
    }

    public IObservableProperty<HalconDeviceConfigurator?> DeviceConfig => _deviceConfig;

    public IObservableProperty<HalconOpenConfigurator?> OpenConfig => _openConfig;

    public IHalconSettingSerializer? SettingSerializer
    {
        get => _settingSerializer;
        set
        {
            _settingSerializer = value;
            // Clearing the serializer also clears the open configurator, since open settings are
            // built only from a serializer.
            if (value == null)
            {
                _openConfig.Value = null;
                return;
            }

            // Each assignment builds a fresh configurator from the grabber's definitions, with the
            // saved values laid over them.
            _openConfig.Value = new HalconOpenConfigurator(_frameGrabber, value.DeserializeOpenSettings());
        }
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _openConfig.Dispose();
            _deviceConfig.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public IDisposable NotifyOpened(HOpenScopeBase hOpenScopeBase, IHalconSettingSerializer halconSettingSerializerFunc)
    {
        _deviceConfig.Value = new HalconDeviceConfigurator(hOpenScopeBase);
        // Disposing the returned handle sets DeviceConfig back to null.
        return Disposable.Create(() => _deviceConfig.Value = null);
    }

    public IReadOnlyList<SerializedDeviceSetting> DeserializeDeviceSettings()
    {
        return SettingSerializer!.DeserializeDeviceSettings();
    }

    public void SerializeDeviceSettings()
    {
        // Nothing is written while no scope is open.
        if (DeviceConfig.Value != null)
            SettingSerializer!.SerializeDeviceSettings(DeviceConfig.Value.Settings);
    }

    public void SerializeOpenSettings()
    {
        // Needs both a serializer and an open configurator; the specific and the generic open
        // settings are written together.
        SettingSerializer!.SerializeOpenSettings(_openConfig.Value!.Settings.Items,
            _openConfig.Value.SettingsGeneric.Items);
    }
}
