/*
 * Merges the force-plate and pressure-pad device lists into one observable list of data-device
 * models, passing each device through as-is.
 */
using System;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Hardware;

public sealed class SensorPlateHardwareDevicesModel : ISensorPlateHardwareDevicesModel, IHardwareDevicesModel<IDataDeviceModel>, IDisposable
{
    private bool _isDisposed;

    public IObservableList<IDataDeviceModel> Devices { get; }

    public SensorPlateHardwareDevicesModel(IForcePlateDevicesModel forcePlateDevicesModel, IPressurePadDevicesModel pressurePadDevicesModel)
    {
        // Or joins the two change streams so the result holds items from either source.
        // AsObservableList turns the merged stream into a list that stays subscribed to both
        // sources.
        Devices = forcePlateDevicesModel.Devices.Connect().Transform<IForcePlateDevice, IDataDeviceModel>((IForcePlateDevice v) => v, false).Or(pressurePadDevicesModel.Devices.Connect().Transform<IPressurePadDevice, IDataDeviceModel>((IPressurePadDevice v) => v, false))
            .AsObservableList();
    }

    public void Dispose()
    {
        if (!_isDisposed)
        {
            try
            {
                // Disposing the derived list ends its subscription to both source streams.
                Devices.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
