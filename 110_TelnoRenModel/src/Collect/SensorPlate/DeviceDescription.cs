/*
 * Describes which sensor plate devices a setup refers to by identifier, without holding the device
 * objects themselves. Create turns a live pressure pad or force plate device into a description
 * that keeps only its identifier. MatchWithDevice goes the other way and selects, from a given
 * device list, those that compare equal to the described identifier. A composite description
 * groups pad and plate descriptions under a sensor plate version and is matched by matching each
 * of its parts recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Collect.SensorPlate
{
  public static class DeviceDescription
  {
    public static IDeviceDescription Create(IDataDeviceModel dataDeviceModel)
    {
      switch (dataDeviceModel)
      {
        case IPressurePadDevice pressurePad:
          return new DeviceDescriptionPressurePad(pressurePad.Identifier);

        case IForcePlateDevice forcePlate:
          return new DeviceDescriptionForcePlate(forcePlate.Identifier);
      }

      // A device that is neither a pressure pad nor a force plate ends up here and throws.
      throw new ArgumentOutOfRangeException(nameof(dataDeviceModel));
    }

    /// <summary>
    /// Returns the description paired with its matching devices; an empty array means nothing
    /// matched and is not treated as an error.
    /// </summary>
    public static DeviceDescriptionAndDevices MatchWithDevice(IDeviceDescription description,
      IReadOnlyCollection<IDataDeviceModel> devices)
    {
      switch (description)
      {
        case DeviceDescriptionForcePlate forcePlate:
          return new DeviceDescriptionAndDevices(description,
            devices.OfType<IForcePlateDevice>()
                      .Where(v => v.Equals(forcePlate.Identifier))
                      .ToArray()
          );

        case DeviceDescriptionPressurePad pressurePad:
          return new DeviceDescriptionAndDevices(description,
            devices.OfType<IPressurePadDevice>()
                      .Where(v => v.Equals(pressurePad.Identifier))
                      .ToArray()
          );

        case DeviceDescriptionComposite composite:
        {
          // In the combined array, pressure pad matches come before force plate matches, each
          // group keeping the order of its composite's collection.
          var pressurePads = composite.PressurePads.Select(v => MatchWithDevice(v, devices)).ToArray();
          var forcePlates = composite.ForcePlates.Select(v => MatchWithDevice(v, devices)).ToArray();
            
          return new DeviceDescriptionAndDevices(description,
            pressurePads.SelectMany(v => v.Devices).Concat(forcePlates.SelectMany(v => v.Devices))
              .ToArray());
        }
      }

      // This is reached for any description type other than the three handled above.
      throw new ArgumentOutOfRangeException(nameof(devices));
    }
  }

  /// <summary>
  /// Only the composite carries a sensor plate version; all three constructor arguments must be
  /// non-null, although the collections may be empty.
  /// </summary>
  public class DeviceDescriptionComposite : IDeviceDescription
  {
    public SensorPlateVersion SensorPlateVersion { get; }
    public IReadOnlyCollection<DeviceDescriptionPressurePad> PressurePads { get; }
    public IReadOnlyCollection<DeviceDescriptionForcePlate> ForcePlates { get; }

    public DeviceDescriptionComposite(
      SensorPlateVersion sensorPlateVersion,
      IReadOnlyCollection<DeviceDescriptionPressurePad> pressurePads,
      IReadOnlyCollection<DeviceDescriptionForcePlate> forcePlates
    )
    {
      SensorPlateVersion = sensorPlateVersion ?? throw new ArgumentNullException(nameof(sensorPlateVersion));
      PressurePads = pressurePads ?? throw new ArgumentNullException(nameof(pressurePads));
      ForcePlates = forcePlates ?? throw new ArgumentNullException(nameof(forcePlates));
    }
  }

  /// <summary>
  /// Its identity is the identifier alone, which MatchWithDevice compares against force plate
  /// devices with Equals.
  /// </summary>
  public class DeviceDescriptionForcePlate : IDeviceDescription
  {
    public ForcePlateIdentifier Identifier { get; }

    public DeviceDescriptionForcePlate(ForcePlateIdentifier id)
    {
      Identifier = id;
    }
  }

  /// <summary>
  /// Its identity is the identifier alone, which MatchWithDevice compares against pressure pad
  /// devices with Equals.
  /// </summary>
  public class DeviceDescriptionPressurePad : IDeviceDescription
  {
    public PressurePadIdentifier Identifier { get; }

    public DeviceDescriptionPressurePad(PressurePadIdentifier id)
    {
      Identifier = id;
    }
  }
}
