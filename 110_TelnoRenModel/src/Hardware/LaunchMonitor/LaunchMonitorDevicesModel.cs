/*
 * Keeps a live list of launch monitor devices that follows the connectivity model's available
 * identifiers. On each new identifier its settings are synced so only the configured active
 * monitor is enabled, then the factory builds a device; identifiers it cannot build are skipped. A
 * fault anywhere earlier in the pipeline ends discovery for the rest of the session instead of
 * propagating.
 */
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Hardware.LaunchMonitor;

public class LaunchMonitorDevicesModel : ILaunchMonitorDevicesModel
{
    private bool _isDisposed;
    private readonly IObservableList<ILaunchMonitorDevice> _devices;

    public LaunchMonitorDevicesModel(
        ISettingsModel settings,
        ISchedulers schedulerProvider,
        ILaunchMonitorDeviceConnectivityModel connectivityModel,
        IHardwareDeviceFactory<LaunchMonitorIdentifier, ILaunchMonitorDevice> deviceFactory)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(schedulerProvider);
        ArgumentNullException.ThrowIfNull(deviceFactory);

        _devices = connectivityModel.AvailableDevices
            .Connect()
            .ObserveOn(schedulerProvider.Default)
            .OnItemAdded(v =>
            {
                Log.Model.Debug($"Added device: {v}");
                // Runs before Transform, so settings are written even when the device later fails
                // to be created.
                DisableIfNotCurrentlyActive(settings, v);
            })
            .OnItemRemoved(v => Log.Model.Debug($"Removed device: {v}"), true)
            .Transform(v =>
            {
                try
                {
                    return deviceFactory.Create(v);
                }
                catch (DeviceUnavailableException ex) when (!connectivityModel.AvailableDevices.Items.Contains(v))
                {
                    Log.Model.Info($"LaunchMonitorDevice for {v} disconnected before it could be created; excluding it from discovery ({ex.Message})");
                    return null;
                }
                catch (Exception ex)
                {
                    Log.Model.Error(ex, $"Failed to create LaunchMonitorDevice for {v}; excluding it from discovery");
                    return null;
                }
            })
            .Filter(v => v != null)
            .Catch((Exception e) =>
            {
                Log.Model.Error(e, "Launch monitor discovery pipeline faulted; no further devices will be discovered this session");
                // Returning an empty sequence completes the stream, so the list gets no further
                // changes.
                return Observable.Empty<IChangeSet<ILaunchMonitorDevice>>();
            })
            .DisposeMany()
            .AsObservableList();
    }

    private static void DisableIfNotCurrentlyActive(ISettingsModel settings, LaunchMonitorIdentifier v)
    {
        LaunchMonitorDeviceSettings deviceSettings = settings.Hardware.GetOrCreateLaunchMonitorSettings(v, out bool isNew);
        // Only the identifier equal to the one chosen as active in settings is enabled; e.g. with
        // A chosen and B also connected, A is enabled and B disabled.
        bool isActive = v.Equals(settings.Hardware.LaunchMonitor.LaunchMonitor);

        // Saving only on a change or a new entry keeps repeated connections of the same device
        // from rewriting settings.
        if (deviceSettings.IsEnabled != isActive || isNew)
        {
            deviceSettings.IsEnabled = isActive;
            settings.Hardware.Save();
        }
    }

    public IObservableList<ILaunchMonitorDevice> Devices => _devices;

    public void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            _devices.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
