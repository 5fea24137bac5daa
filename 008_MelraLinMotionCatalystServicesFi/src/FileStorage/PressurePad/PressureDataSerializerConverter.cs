using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Collect.HardwareVersions;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using UnitsNet.Units;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.PressurePad;

/// <summary>
/// Builds one combined per-sample correction for data saved by older serialization versions; no
/// converter is added for versions above 2.
/// </summary>
public static class PressureDataSerializerConverter
{
  public static Func<PressureSample, PressureSample> GetConverterAlgorithms(
    PressurePadIdentifier pressurePadIdentifier,
    int serializationVersion,
    bool dataIsLeftHanded)
  {
    var list = new List<Func<PressureSample, PressureSample>>();

    // Order matters: converters are chained in the order added, so for version 2 only the
    // unit fix runs, and for versions 0 and 1 the BrisaVo-pad rewrite runs before the
    // left-handed flip.
    V2UnitFix(serializationVersion, list);
    V1BrisaVoUnitAndScaleCorrection(pressurePadIdentifier, serializationVersion, list);
    V0LeftHandedRotationCorrection(serializationVersion, dataIsLeftHanded, list);

    // Each converter receives the sample returned by the one before it; with no converters the
    // shared identity delegate is returned.
    return list.Count <= 0
      ? DoNothing 
      : list.Aggregate((funcTotal, func) => sample => func(funcTotal(sample)));
  }

  private static readonly Func<PressureSample, PressureSample> DoNothing = sample => sample;

  private static void V0LeftHandedRotationCorrection(
    int serializationVersion,
    bool dataIsLeftHanded,
    List<Func<PressureSample, PressureSample>> converters)
  {
    // Uses non-short-circuit &, so both operands are always evaluated; only version 0 left-handed
    // data is rotated.
    if (serializationVersion == 0 & dataIsLeftHanded)
    {
      converters.Add(sample =>
      {
        // Rotates the sample's data in place and returns the same instance.
        sample.Data.FlipMirrorRotate(false, false, true);
        return sample;
      });
    }
  }

  private static void V1BrisaVoUnitAndScaleCorrection(
    PressurePadIdentifier pressurePadIdentifier,
    int serializationVersion,
    List<Func<PressureSample, PressureSample>> converters)
  {
    // A null identifier skips this correction rather than throwing. Versions 0 and 1 from
    // BrisaVo pads are rewritten to psi with a fixed scale of 200.
    if (pressurePadIdentifier != null && pressurePadIdentifier.Type == PressurePadDeviceType.BrisaVo &&
        serializationVersion < 2)
    {
      // Builds a new sample, which is passed on to the next converter in the list.
      converters.Add(v => new PressureSample(v.Data, v.CellSpacing, PressureUnit.PoundForcePerSquareInch, 200, v.Time));
    }
  }

  private static void V2UnitFix(int serializationVersion, List<Func<PressureSample, PressureSample>> converters)
  {
    // Only exactly version 2 gets this fix; the unit is forced to psi and the scale is kept.
    if (serializationVersion == 2)
    {
      converters.Add(v => new PressureSample(v.Data, v.CellSpacing, PressureUnit.PoundForcePerSquareInch, v.Scale, v.Time));
    }
  }
}
