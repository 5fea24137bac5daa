/*
 * Publishes the current list of data devices and a filtered list derived from it. The filtered
 * list is recomputed whenever the device list or the sensor plate version emits: device
 * descriptions pass through a chain of filters and are matched back to their devices. Both streams
 * are replayed and connected in the constructor, so late subscribers get the latest snapshot, and
 * Dispose releases both connections together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Collect.SensorPlate;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Hardware
{
  public class FilteredSensorPlateDevicesModel : IFilteredSensorPlateDevicesModel
  {
    private bool _isDisposed = false;
    private readonly CompositeDisposable _cd = new CompositeDisposable();

    public FilteredSensorPlateDevicesModel(ISensorPlateDevicesModel sensorPlateDevicesModel, ISensorPlateVersionModel sensorPlateVersionModel)
    {
      if (sensorPlateDevicesModel == null)
        throw new ArgumentNullException(nameof(sensorPlateDevicesModel));

      if (sensorPlateVersionModel == null)
        throw new ArgumentNullException(nameof(sensorPlateVersionModel));

      // StartWith supplies an empty snapshot, so subscribers and the CombineLatest below get a
      // value before any device arrives; Replay(1) keeps only the latest snapshot.
      var dataDeviceModels = sensorPlateDevicesModel.Devices.Connect().ToCollection().StartWith(new List<IDataDeviceModel>()).Replay(1);
      _cd.Add(dataDeviceModels.Connect());
      Devices = dataDeviceModels.CastToNonBlocking();

      // set up the filter chain
      var deviceFilterChain = new BaseballWithPressureFilter();
      deviceFilterChain
        .RegisterNext(new BaseballFilter())
        .RegisterNext(new MotionPlate4Filter())
        .RegisterNext(new MotionPlate5Filter())
        .RegisterNext(new MotionPlate6Filter());

      // The version value is discarded and only triggers a re-filter, but nothing is emitted until
      // the version has produced at least once.
      IConnectableObservable<IReadOnlyCollection<DeviceDescriptionAndDevices>> filteredDevices = dataDeviceModels
        .CombineLatest(sensorPlateVersionModel.SensorPlateVersion, (fhw, sp) => fhw)
        .Select(p =>
        {
          var ip = p.Select(DeviceDescription.Create).ToArray();
          // The filters work on descriptions alone, so each surviving description is paired back
          // with its device from the same snapshot.
          return deviceFilterChain.Process(ip)
            .Select(v => DeviceDescription.MatchWithDevice(v, p)).ToArray();
        }).Replay(1);

      _cd.Add(filteredDevices.Connect());

      FilteredDevices = filteredDevices.CastToNonBlocking();
    }

    public INonBlockingObservable<IReadOnlyCollection<IDataDeviceModel>> Devices { get; }

    public INonBlockingObservable<IReadOnlyCollection<DeviceDescriptionAndDevices>> FilteredDevices { get; }

    public void Dispose()
    {
      // Repeated calls do nothing.
      if (_isDisposed) return;
      try
      {
        _cd.Dispose();
      }
      finally
      {
        // The flag is set even if disposal throws, so it is never retried.
        _isDisposed = true;
      }
    }
  }
}
