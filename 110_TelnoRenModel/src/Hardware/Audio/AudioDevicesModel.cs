/*
 * Keeps a live list of audio devices that follows the connectivity model's available identifiers.
 * Each new identifier is logged and given default hardware settings if it has none. Settings are
 * saved only when that adds an entry. The identifier is then turned into a device by the factory,
 * and any identifier whose device cannot be built is left out of the list. Devices leaving the
 * list are disposed by it.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Audio;
using DynamicData;
using DynamicData.Aggregation;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;

namespace TelnoRen.Model.Hardware.Audio
{
    public sealed class AudioDevicesModel : IAudioDevicesModel
    {
        private bool _isDisposed;

        private readonly DisposableGroup _cds = new([]);

        public AudioDevicesModel(ISettingsModel settings, ISchedulers schedulerProvider, IAudioDeviceConnectivityModel deviceConnectivityModel, IHardwareDeviceFactory<AudioDeviceIdentifier, IAudioDevice> deviceFactory)
        {
            ArgumentNullException.ThrowIfNull(settings);

            ArgumentNullException.ThrowIfNull(schedulerProvider);

            // Changes move to the default scheduler before any side effect, so settings saves and
            // factory calls run there rather than on the thread that raised the change.
            Devices = deviceConnectivityModel.AvailableDevices.Connect()
                .ObserveOn(schedulerProvider.Default)
                .OnItemAdded(v =>
                {
                    Log.Model.Debug($"Added device: {v}");

                    if (settings.Hardware.AddIfNotExists(new AudioDeviceSettings(v)))
                    {
                        settings.Hardware.Save();
                    }
                })
                .OnItemRemoved(v => Log.Model.Debug($"Removed device: {v}"))
                .Transform(v =>
                {
                    try
                    {
                        return deviceFactory.Create(v);
                    }
                    catch (global::MelraLin.Collect.Core.DeviceUnavailableException ex)
                    {
                        Log.Model.Warn(ex, $"AudioDevice for {v} is not available; excluding it from discovery");
                        // Null marks a failed creation. The filter after this transform drops it,
                        // so Devices holds only built devices.
                        return null;
                    }
                    catch (Exception e)
                    {
                        Log.Model.Error(e, $"Failed to create AudioDevice for {v}; excluding it from discovery");
                        return null;
                    }
                })
                .Filter(v => v is not null)
                .Catch<IChangeSet<IAudioDevice>, Exception>(e =>
                {
                    // Swapping the error for an empty sequence ends the stream quietly instead of
                    // passing the exception on to list subscribers.
                    Log.Model.Error(e, "Audio device discovery pipeline faulted; no further devices will be discovered this session");
                    return Observable.Empty<IChangeSet<IAudioDevice>>();
                })
                .DisposeMany()
                .AsObservableList();
        }

        public IObservableList<IAudioDevice> Devices { get; }

        public void Dispose()
        {
            // Repeat calls return at once.
            if (_isDisposed) return;

            try
            {
                Devices.Dispose();
                _cds.Dispose();
            }
            finally
            {
                // Set in finally, so a throw from either Dispose still marks the model disposed
                // and a later call does not retry.
                _isDisposed = true;
            }
        }
    }
}
