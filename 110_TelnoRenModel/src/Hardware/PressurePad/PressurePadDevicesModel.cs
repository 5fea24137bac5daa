/*
 * Keeps a live list of pressure-pad devices that mirrors the connectivity model's set of available
 * pad identifiers. Each change is moved onto the default scheduler, and a newly seen pad is
 * recorded in the hardware settings. The pad is then turned into a device through the injected
 * factory and materialised into Devices. Pads whose device cannot be created are dropped, and
 * discovery carries on. Disposing the model tears down the list and, through DisposeMany, the
 * devices it holds.
 */
using System;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Hardware.PressurePad
{
    public sealed class PressurePadDevicesModel : IPressurePadDevicesModel
    {
        private readonly DisposableGroup _cds = new(
        );
        private bool _isDisposed;

        public PressurePadDevicesModel(
            ISettingsModel settings,
            ISchedulers schedulerProvider,
            IPressureDeviceConnectivityModel pressureDeviceConnectivityModel,
            IHardwareDeviceFactory<PressurePadIdentifier, IPressurePadDevice> deviceFactory)
        {
            ArgumentNullException.ThrowIfNull(settings);
            ArgumentNullException.ThrowIfNull(schedulerProvider);

            Devices =
                pressureDeviceConnectivityModel.AvailableDevices
                    .Connect()
                    .ObserveOn(schedulerProvider.Default)
                    .OnItemAdded(v =>
                    {
                        Log.Model.Debug($"Added device: {v}");

                        // The file is saved only when AddIfNotExists reports that it added an
                        // entry, so reconnecting a known pad causes no write.
                        if (settings.Hardware.AddIfNotExists(new PressurePadDeviceSettings(v)))
                            settings.Hardware.Save();
                    })
                    .OnItemRemoved(v =>
                    {
                        Log.Model.Debug($"Removed device: {v}");
                    })
                    .Transform(v =>
                    {
                        try
                        {
                            return deviceFactory.Create(v);
                        }
                        catch (DeviceUnavailableException)
                        {
                            // handle & continue
                            Log.Model.Info($"PressurePadDevice for {v} is no longer available; excluding it from discovery");
                            // Null marks the failed pad, and the Filter below removes it, so one
                            // bad device does not fault the whole list.
                            return null;
                        }
                        catch (Exception ex)
                        {
                            Log.Model.Error(ex, $"Failed to create PressurePadDevice for {v}; excluding it from discovery");
                            return null;
                        }
                    })
                    .Filter(v => v is not null)
                    .Catch<IChangeSet<IPressurePadDevice>, Exception>(e =>
                    {
                        // An error that escapes the per-item handling ends the stream as an empty
                        // sequence, and Devices receives no further changes.
                        Log.Model.Error(e, "Pressure pad discovery pipeline faulted; no further devices will be discovered this session");
                        return Observable.Empty<IChangeSet<IPressurePadDevice>>();
                    })
                    .DisposeMany()
                    .AsObservableList();
        }

        #region IPressurePadDevicesModel Members

        public IObservableList<IPressurePadDevice> Devices { get; }

        #endregion

        #region IDisposable Members

        /// <summary>
        ///     Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged
        ///     resources.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                Devices.Dispose();
                _cds.Dispose();
            }
            finally
            {
                // Set in finally, so a second Dispose call does nothing even if the first one
                // threw.
                _isDisposed = true;
            }
        }

        #endregion
    }
}
