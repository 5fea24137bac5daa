using TelnoRen.Collect.HardwareVersions;
using System;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.PressurePad.Versions;

/// <summary>
/// Base for hardware model descriptions; identity rests on the Version number alone.
/// </summary>
public abstract class PressurePadVersion : IEquatable<PressurePadVersion>, IPressurePadVersion
{
  public virtual PressureFilterConfig DefaultFilterConfig { get; } = PressureFilterConfig.None;
  public abstract int Version { get; }


  public PressurePadDeviceType MeasurementDeviceType { get; protected set; }
  /// <summary>
  /// This stays null until a subclass constructor assigns it, so every subclass must set these
  /// strings.
  /// </summary>
  public string MeasurementDeviceRevision { get; protected set; } = null!;

  public string MeasurementDeviceName => StringEnum.GetStringValue(MeasurementDeviceType);
  public string MeasurementDeviceManufacturer { get; protected set; } = null!;

  /// <summary>
  /// Name and manufacturer of the pressure pad
  /// </summary>
  public string PressurePadNameManufacturer { get; protected set; } = null!;

  /// <summary>
  /// Name of the pressure pad manufacturer
  /// </summary>
  public string PressurePadManufacturer { get; protected set; } = null!;
  public abstract Length2d TotalArea { get; }
  public abstract SIMargins SensitiveAreaMargins { get; }
  public abstract int InternalRows { get; }
  public abstract int InternalColumns { get; }

  /// <summary>
  /// Size of one cell, as the pad layouts compute it: the sensitive area of one pad (the left pad
  /// of a dual version) divided by the internal rows and columns.
  /// </summary>
  public Length2d CellSpacing
  {
    get
    {
      var margins = this is IDualPressurePadVersion dual ? dual.LeftPadSensitiveAreaMargins : SensitiveAreaMargins;
      var sensitiveArea = SIRectangle.Crop(SIRectangle.FromCentered(Length2d.Zero, TotalArea.X, TotalArea.Y), margins);
      return new Length2d(sensitiveArea.Width / InternalColumns, sensitiveArea.Height / InternalRows);
    }
  }

  /// <summary>
  /// The noise filter of DefaultFilterConfig as filter type and parameter array (null parameters
  /// for no filter).
  /// </summary>
  public void GetDefaultFilterSettings(out PressureDataFilterType filterType, out double[] filterParameters)
  {
    var noiseFilter = DefaultFilterConfig.NoiseFilter;
    filterType = noiseFilter.FilterType == PressureNoiseFilterTypeEnum.AreaNoiseFilter2D
      ? PressureDataFilterType.AreaNoiseFilter2D
      : PressureDataFilterType.None;
    filterParameters = noiseFilter.FilterParameters;
  }

  public override string ToString()
  {
    // E.g. "PressurePadVersion 5".
    return $"{nameof(PressurePadVersion)} {Version}";
  }

  /// <summary>
  /// This compares only Version, whatever the runtime type, so every subclass must return a
  /// distinct number.
  /// </summary>
  public bool Equals(PressurePadVersion? other)
  {
    if (other is null)
      return false;

    if (ReferenceEquals(this, other))
      return true;

    return Equals(Version, other.Version);
  }

  public override bool Equals(object? obj)
  {
    if (obj is null)
      return false;

    if (ReferenceEquals(this, obj))
      return true;

    // Objects of different runtime types are never equal here, even with a matching Version.
    if (obj.GetType() != GetType())
      return false;

    return Equals((PressurePadVersion)obj);
  }

  public override int GetHashCode()
  {
    // This hashes the same field Equals compares, keeping hashing consistent with equality.
    return Version.GetHashCode();
  }
}
