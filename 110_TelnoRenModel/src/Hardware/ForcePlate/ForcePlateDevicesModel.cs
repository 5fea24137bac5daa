/*
 * Keeps a live list of force plate devices that follows the connectivity model's available
 * identifiers, handled on the default scheduler. Each new identifier is logged and gets default
 * plate settings saved if none exist, then the factory turns it into a device; identifiers the
 * factory fails on are left out. Devices are disposed when their identifier disappears, and a
 * background quick tare can be started for every listed plate.
 */
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Hardware.ForcePlate;

public sealed class ForcePlateDevicesModel : IForcePlateDevicesModel
{
    private bool _isDisposed;

    private readonly IObservableList<IForcePlateDevice> _devices;

    private readonly DisposableGroup _cds = new();

    public ForcePlateDevicesModel(
        ISettingsModel settings,
        ISchedulers schedulerProvider,
        IForceDeviceConnectivityModel forceDeviceConnectivityModel,
        IHardwareDeviceFactory<ForcePlateIdentifier, IForcePlateDevice> deviceFactory)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(schedulerProvider);

        _devices = forceDeviceConnectivityModel.AvailableDevices
            .Connect()
            .ObserveOn(schedulerProvider.Default)
            .OnItemAdded(v =>
            {
                Log.Model.Debug($"Added device: {v}");
                // Save runs only when AddIfNotExists returns true, so reconnecting an already
                // known plate writes nothing.
                if (settings.Hardware.AddIfNotExists(new ForcePlateDeviceSettings(v)))
                    settings.Hardware.Save();
            })
            .OnItemRemoved(v => Log.Model.Debug($"Removed device: {v}"), true)
            .Transform(id =>
            {
                try
                {
                    return deviceFactory.Create(id);
                }
                catch (Exception ex)
                {
                    Log.Model.Error(ex, $"Failed to create ForcePlateDevice for {id}, skipping");
                    // The null result is dropped by the Filter below, so one faulty plate leaves
                    // the other plates in the list.
                    return null;
                }
            })
            .Filter(d => d != null)
            .DisposeMany()
            .AsObservableList();
    }

    public IObservableList<IForcePlateDevice> Devices => _devices;

    // Fire-and-forget routine Tare for every already-connected plate.
    public void TareConnectedPlatesInBackground()
    {
        // Each plate present now gets its own task, and the method returns without awaiting any of
        // them.
        foreach (var plate in _devices.Items)
        {
            var capturedPlate = plate;
            Task.Run(async () =>
                {
                    try
                    {
                        // Cancellation is swallowed silently while any other failure is only
                        // logged, so no exception escapes the unawaited task.
                        await capturedPlate.TryQuickTareAsync().ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Log.Collect.Warn(ex, $"Routine quick tare failed for force plate {capturedPlate.Identifier}.");
                    }
                });
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            _devices.Dispose();
            _cds.Dispose();
        }
        finally
        {
            // The flag is set in finally, so even if disposing the list throws, a second Dispose
            // call returns at once.
            _isDisposed = true;
        }
    }
}
