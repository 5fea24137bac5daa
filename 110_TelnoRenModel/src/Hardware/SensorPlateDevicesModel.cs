/*
 * Merges the force plate and pressure pad device lists into one live list of IDataDeviceModel,
 * combined as a union of both sources. This object owns that list and disposes it.
 */
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Hardware
{
  public class SensorPlateDevicesModel : ISensorPlateDevicesModel
  {
    private bool _isDisposed = false;

    public SensorPlateDevicesModel(IForcePlateDevicesModel forcePlateDevicesModel, IPressurePadDevicesModel pressurePadDevicesModel)
    {
      Devices = forcePlateDevicesModel.Devices.Connect().Transform(v => (IDataDeviceModel)v)
        .Or(pressurePadDevicesModel.Devices.Connect().Transform(v => (IDataDeviceModel)v))
        .AsObservableList();
    }

    public IObservableList<IDataDeviceModel> Devices { get; }

    public void Dispose()
    {
      // A second Dispose call is ignored; the flag is set in finally, so it stays set even if
      // disposal throws.
      if (_isDisposed) return;
      try
      {
        Devices.Dispose();
      }
      finally 
      {
        _isDisposed = true;
      }
    }
  }
}
