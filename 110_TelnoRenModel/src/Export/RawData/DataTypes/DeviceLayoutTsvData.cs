/*
 * Describes one row of a device layout table for CsvHelper, where each Name attribute sets the
 * column header to the property's own name, so renaming a property renames its column. Position,
 * orientation, size and sensitive-area values are nullable doubles, so a row can hold no value for
 * them.
 */
using CsvHelper.Configuration.Attributes;

namespace TelnoRen.Model.Export.RawData.DataTypes;
public sealed record DeviceLayoutTsvData
{
  /// <summary>
  /// Text columns start as an empty string, so a row built without them still holds a non-null
  /// value.
  /// </summary>
  [Name(nameof(DeviceType))]
  public string DeviceType { get; init; } = string.Empty;

  [Name(nameof(DeviceIdentifier))]
  public string DeviceIdentifier { get; init; } = string.Empty;

  [Name(nameof(PositionX))]
  public double? PositionX { get; init; }

  [Name(nameof(PositionY))]
  public double? PositionY { get; init; }

  [Name(nameof(OrientationDegrees))]
  public double? OrientationDegrees { get; init; }

  [Name(nameof(WidthMeters))]
  public double? WidthMeters { get; init; }

  [Name(nameof(LengthMeters))]
  public double? LengthMeters { get; init; }

  [Name(nameof(SensitiveAreaLeftMarginMeters))]
  public double? SensitiveAreaLeftMarginMeters { get; init; }

  [Name(nameof(SensitiveAreaTopMarginMeters))]
  public double? SensitiveAreaTopMarginMeters { get; init; }

  [Name(nameof(SensitiveAreaRightMarginMeters))]
  public double? SensitiveAreaRightMarginMeters { get; init; }

  [Name(nameof(SensitiveAreaBottomMarginMeters))]
  public double? SensitiveAreaBottomMarginMeters { get; init; }

  [Name(nameof(SensitiveAreaWidthMeters))]
  public double? SensitiveAreaWidthMeters { get; init; }

  [Name(nameof(SensitiveAreaLengthMeters))]
  public double? SensitiveAreaLengthMeters { get; init; }

  /// <summary>
  /// Unlike the other columns, the two cell spacing values have setters, so they can be changed on
  /// an instance after it is created.
  /// </summary>
  [Name(nameof(CellSpacingMetersX))]
  public double? CellSpacingMetersX { get; set; }

  [Name(nameof(CellSpacingMetersY))]
  public double? CellSpacingMetersY { get; set; }
}
