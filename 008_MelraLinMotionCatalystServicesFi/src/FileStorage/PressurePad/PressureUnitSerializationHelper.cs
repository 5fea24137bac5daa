/*
 * Translates pressure units between UnitsNet's PressureUnit and a local enum whose integer values
 * are the ones kept in stored data, so those files do not depend on the numbering of UnitsNet's
 * own enum. Writing goes from a nullable PressureUnit to SerializedPressureUnit and then to an
 * int. Reading casts the int back to SerializedPressureUnit and switches to a nullable
 * PressureUnit. A null unit travels as Undefined (0) and comes back as null. Units with no
 * counterpart on either side throw instead of being mapped to a nearby unit.
 */
using System;
using UnitsNet.Units;

namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.PressurePad;

/// <summary>
/// UnitsNet Unit enums are currently not serialized/stable for forward or backward compatibility and the
/// Serializer.UnitsNetSetup.SetupDefaultMappings() configures a substantial amount of options to support it.
///
/// As an alternative approach, add a serializable neutral enum for the Unit. Current approach "works" but
/// is brittle if UnitsNet changes order or names.
/// </summary>
public static class PressureUnitSerializationHelper
{
  /// <summary>
  /// Only Undefined has an explicit value; each later member takes the previous value plus one, so
  /// its stored number is its position. Inserting, removing or reordering members would change the
  /// meaning of ints already written, so new members belong after Torr.
  /// </summary>
  public enum SerializedPressureUnit
  {
    /// <summary>
    /// Zero is the default int, so a field that was never set reads back as Undefined and converts
    /// to a null unit.
    /// </summary>
    Undefined=0,
    Atmosphere,
    Bar,
    Centibar,
    Decapascal,
    Decibar,
    DynePerSquareCentimeter,
    /// <summary>
    /// Kept although the reverse mapping throws for it, because removing it would shift the stored
    /// value of every later member down by one.
    /// </summary>
    FootOfElevation,
    FootOfHead,
    Gigapascal,
    Hectopascal,
    InchOfMercury,
    InchOfWaterColumn,
    Kilobar,
    KilogramForcePerSquareCentimeter,
    KilogramForcePerSquareMeter,
    KilogramForcePerSquareMillimeter,
    KilonewtonPerSquareCentimeter,
    KilonewtonPerSquareMeter,
    KilonewtonPerSquareMillimeter,
    Kilopascal,
    KilopoundForcePerSquareFoot,
    KilopoundForcePerSquareInch,
    Megabar,
    MeganewtonPerSquareMeter,
    Megapascal,
    /// <summary>
    /// Like FootOfElevation, this member keeps its slot only so that later values do not move; it
    /// has no forward mapping and throws when read.
    /// </summary>
    MeterOfElevation,
    MeterOfHead,
    Microbar,
    Micropascal,
    Millibar,
    MillimeterOfMercury,
    MillimeterOfWaterColumn,
    Millipascal,
    NewtonPerSquareCentimeter,
    NewtonPerSquareMeter,
    NewtonPerSquareMillimeter,
    Pascal,
    PoundForcePerSquareFoot,
    /// <summary>
    /// Counting from Undefined = 0, this member is 39, so the Int method returns 39 for
    /// PressureUnit.PoundForcePerSquareInch, and 39 reads back as that same unit.
    /// </summary>
    PoundForcePerSquareInch,
    PoundPerInchSecondSquared,
    TechnicalAtmosphere,
    TonneForcePerSquareCentimeter,
    TonneForcePerSquareMeter,
    TonneForcePerSquareMillimeter,
    /// <summary>
    /// Torr is 45, the highest value; any stored int above 45 or below 0 reaches the final throw
    /// when read.
    /// </summary>
    Torr,
  }

  /// <summary>
  /// This is the form used for storage: the enum result is cast to its underlying int, for example
  /// null gives 0 and Bar gives 2. It throws the same exceptions as the method it calls.
  /// </summary>
  public static int UnitsNetPressureToSerializedPressureUnitInt(PressureUnit? unit)
  {
    return (int)UnitsNetPressureToSerializedPressureUnit(unit);
  }

  /// <summary>
  /// Null returns Undefined. Each listed UnitsNet unit returns the member of the same name. The two
  /// "per square mil" units throw NotSupportedException, and any other value ends at the
  /// ArgumentOutOfRangeException below.
  /// </summary>
  public static SerializedPressureUnit UnitsNetPressureToSerializedPressureUnit(PressureUnit? unit)
  {
    //astyle format disabled due to zero readability here
    //@formatter:off
    if (!unit.HasValue) return SerializedPressureUnit.Undefined;
    // Past the null check this is always true, so the switch runs for every non-null unit; a value
    // without a matching case leaves the switch without returning.
    if (unit.HasValue)
      switch (unit.GetValueOrDefault())
      {
        // Cases go by name, not by number, so the UnitsNet and local enums may order their members
        // differently without affecting the result.
        case PressureUnit.Atmosphere:                       return SerializedPressureUnit.Atmosphere;
        case PressureUnit.Bar:                              return SerializedPressureUnit.Bar;
        case PressureUnit.Centibar:                         return SerializedPressureUnit.Centibar;
        case PressureUnit.Decapascal:                       return SerializedPressureUnit.Decapascal;
        case PressureUnit.Decibar:                          return SerializedPressureUnit.Decibar;
        case PressureUnit.DynePerSquareCentimeter:          return SerializedPressureUnit.DynePerSquareCentimeter;
        case PressureUnit.FootOfHead:                       return SerializedPressureUnit.FootOfHead;
        case PressureUnit.Gigapascal:                       return SerializedPressureUnit.Gigapascal;
        case PressureUnit.Hectopascal:                      return SerializedPressureUnit.Hectopascal;
        case PressureUnit.InchOfMercury:                    return SerializedPressureUnit.InchOfMercury;
        case PressureUnit.InchOfWaterColumn:                return SerializedPressureUnit.InchOfWaterColumn;
        case PressureUnit.Kilobar:                          return SerializedPressureUnit.Kilobar;
        case PressureUnit.KilogramForcePerSquareCentimeter: return SerializedPressureUnit.KilogramForcePerSquareCentimeter;
        case PressureUnit.KilogramForcePerSquareMeter:      return SerializedPressureUnit.KilogramForcePerSquareMeter;
        case PressureUnit.KilogramForcePerSquareMillimeter: return SerializedPressureUnit.KilogramForcePerSquareMillimeter;
        case PressureUnit.KilonewtonPerSquareCentimeter:    return SerializedPressureUnit.KilonewtonPerSquareCentimeter;
        case PressureUnit.KilonewtonPerSquareMeter:         return SerializedPressureUnit.KilonewtonPerSquareMeter;
        case PressureUnit.KilonewtonPerSquareMillimeter:    return SerializedPressureUnit.KilonewtonPerSquareMillimeter;
        case PressureUnit.Kilopascal:                       return SerializedPressureUnit.Kilopascal;
        case PressureUnit.KilopoundForcePerSquareFoot:      return SerializedPressureUnit.KilopoundForcePerSquareFoot;
        case PressureUnit.KilopoundForcePerSquareInch:      return SerializedPressureUnit.KilopoundForcePerSquareInch;
        // The local enum has no member for this unit, so it cannot be stored and the conversion
        // throws rather than choose another unit.
        case PressureUnit.KilopoundForcePerSquareMil:       throw new NotSupportedException();
        case PressureUnit.Megabar:                          return SerializedPressureUnit.Megabar;
        case PressureUnit.MeganewtonPerSquareMeter:         return SerializedPressureUnit.MeganewtonPerSquareMeter;
        case PressureUnit.Megapascal:                       return SerializedPressureUnit.Megapascal;
        case PressureUnit.MeterOfHead:                      return SerializedPressureUnit.MeterOfHead;
        case PressureUnit.Microbar:                         return SerializedPressureUnit.Microbar;
        case PressureUnit.Micropascal:                      return SerializedPressureUnit.Micropascal;
        case PressureUnit.Millibar:                         return SerializedPressureUnit.Millibar;
        case PressureUnit.MillimeterOfMercury:              return SerializedPressureUnit.MillimeterOfMercury;
        case PressureUnit.MillimeterOfWaterColumn:          return SerializedPressureUnit.MillimeterOfWaterColumn;
        case PressureUnit.Millipascal:                      return SerializedPressureUnit.Millipascal;
        case PressureUnit.NewtonPerSquareCentimeter:        return SerializedPressureUnit.NewtonPerSquareCentimeter;
        case PressureUnit.NewtonPerSquareMeter:             return SerializedPressureUnit.NewtonPerSquareMeter;
        case PressureUnit.NewtonPerSquareMillimeter:        return SerializedPressureUnit.NewtonPerSquareMillimeter;
        case PressureUnit.Pascal:                           return SerializedPressureUnit.Pascal;
        case PressureUnit.PoundForcePerSquareFoot:          return SerializedPressureUnit.PoundForcePerSquareFoot;
        case PressureUnit.PoundForcePerSquareInch:          return SerializedPressureUnit.PoundForcePerSquareInch;
        // Same as the kilopound case: there is no serialized slot for this unit, so writing it
        // fails.
        case PressureUnit.PoundForcePerSquareMil:           throw new NotSupportedException();
        case PressureUnit.PoundPerInchSecondSquared:        return SerializedPressureUnit.PoundPerInchSecondSquared;
        case PressureUnit.TechnicalAtmosphere:              return SerializedPressureUnit.TechnicalAtmosphere;
        case PressureUnit.TonneForcePerSquareCentimeter:    return SerializedPressureUnit.TonneForcePerSquareCentimeter;
        case PressureUnit.TonneForcePerSquareMeter:         return SerializedPressureUnit.TonneForcePerSquareMeter;
        case PressureUnit.TonneForcePerSquareMillimeter:    return SerializedPressureUnit.TonneForcePerSquareMillimeter;
        case PressureUnit.Torr:                             return SerializedPressureUnit.Torr;

      }

    // Reached by any non-null PressureUnit value that no case handles, including ints cast to the
    // enum that match no defined unit.
    throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
    //@formatter:on
  }

  /// <summary>
  /// Reverses the mapping for a stored int and gives a nullable unit, so that Undefined can become
  /// null. For example, 0 gives null and 20 gives Kilopascal.
  /// </summary>
  public static PressureUnit? SerializedPressureUnitToUnitsNetPressure(int unit)
  {
    // Casting an int to an enum does not check that the value is defined, so an unknown int such
    // as 99 falls through every case to the throw at the end.
    switch ((SerializedPressureUnit)unit)
    {
      // Undefined is the only case that returns null, which matches the null-to-Undefined step in
      // the forward mapping.
      case SerializedPressureUnit.Undefined: return null;
      case SerializedPressureUnit.Atmosphere: return PressureUnit.Atmosphere;
      case SerializedPressureUnit.Bar: return PressureUnit.Bar;
      case SerializedPressureUnit.Centibar: return PressureUnit.Centibar;
      case SerializedPressureUnit.Decapascal: return PressureUnit.Decapascal;
      case SerializedPressureUnit.Decibar: return PressureUnit.Decibar;
      case SerializedPressureUnit.DynePerSquareCentimeter: return PressureUnit.DynePerSquareCentimeter;
      // Stored value 7 can be read but has no current UnitsNet unit, so the read fails with
      // NotSupportedException instead of returning null or a wrong unit.
      case SerializedPressureUnit.FootOfElevation: throw new NotSupportedException("FootOfElevation unit was removed in UnitsNet 6.0");
      case SerializedPressureUnit.FootOfHead: return PressureUnit.FootOfHead;
      case SerializedPressureUnit.Gigapascal: return PressureUnit.Gigapascal;
      case SerializedPressureUnit.Hectopascal: return PressureUnit.Hectopascal;
      case SerializedPressureUnit.InchOfMercury: return PressureUnit.InchOfMercury;
      case SerializedPressureUnit.InchOfWaterColumn: return PressureUnit.InchOfWaterColumn;
      case SerializedPressureUnit.Kilobar: return PressureUnit.Kilobar;
      case SerializedPressureUnit.KilogramForcePerSquareCentimeter: return PressureUnit.KilogramForcePerSquareCentimeter;
      case SerializedPressureUnit.KilogramForcePerSquareMeter: return PressureUnit.KilogramForcePerSquareMeter;
      case SerializedPressureUnit.KilogramForcePerSquareMillimeter: return PressureUnit.KilogramForcePerSquareMillimeter;
      case SerializedPressureUnit.KilonewtonPerSquareCentimeter: return PressureUnit.KilonewtonPerSquareCentimeter;
      case SerializedPressureUnit.KilonewtonPerSquareMeter: return PressureUnit.KilonewtonPerSquareMeter;
      case SerializedPressureUnit.KilonewtonPerSquareMillimeter: return PressureUnit.KilonewtonPerSquareMillimeter;
      case SerializedPressureUnit.Kilopascal: return PressureUnit.Kilopascal;
      case SerializedPressureUnit.KilopoundForcePerSquareFoot: return PressureUnit.KilopoundForcePerSquareFoot;
      case SerializedPressureUnit.KilopoundForcePerSquareInch: return PressureUnit.KilopoundForcePerSquareInch;
      case SerializedPressureUnit.Megabar: return PressureUnit.Megabar;
      case SerializedPressureUnit.MeganewtonPerSquareMeter: return PressureUnit.MeganewtonPerSquareMeter;
      case SerializedPressureUnit.Megapascal: return PressureUnit.Megapascal;
      // Stored value 26 fails the same way as FootOfElevation.
      case SerializedPressureUnit.MeterOfElevation: throw new NotSupportedException("MeterOfElevation unit was removed in UnitsNet 6.0");
      case SerializedPressureUnit.MeterOfHead: return PressureUnit.MeterOfHead;
      case SerializedPressureUnit.Microbar: return PressureUnit.Microbar;
      case SerializedPressureUnit.Micropascal: return PressureUnit.Micropascal;
      case SerializedPressureUnit.Millibar: return PressureUnit.Millibar;
      case SerializedPressureUnit.MillimeterOfMercury: return PressureUnit.MillimeterOfMercury;
      case SerializedPressureUnit.MillimeterOfWaterColumn: return PressureUnit.MillimeterOfWaterColumn;
      case SerializedPressureUnit.Millipascal: return PressureUnit.Millipascal;
      case SerializedPressureUnit.NewtonPerSquareCentimeter: return PressureUnit.NewtonPerSquareCentimeter;
      case SerializedPressureUnit.NewtonPerSquareMeter: return PressureUnit.NewtonPerSquareMeter;
      case SerializedPressureUnit.NewtonPerSquareMillimeter: return PressureUnit.NewtonPerSquareMillimeter;
      case SerializedPressureUnit.Pascal: return PressureUnit.Pascal;
      case SerializedPressureUnit.PoundForcePerSquareFoot: return PressureUnit.PoundForcePerSquareFoot;
      case SerializedPressureUnit.PoundForcePerSquareInch: return PressureUnit.PoundForcePerSquareInch;
      case SerializedPressureUnit.PoundPerInchSecondSquared: return PressureUnit.PoundPerInchSecondSquared;
      case SerializedPressureUnit.TechnicalAtmosphere: return PressureUnit.TechnicalAtmosphere;
      case SerializedPressureUnit.TonneForcePerSquareCentimeter: return PressureUnit.TonneForcePerSquareCentimeter;
      case SerializedPressureUnit.TonneForcePerSquareMeter: return PressureUnit.TonneForcePerSquareMeter;
      case SerializedPressureUnit.TonneForcePerSquareMillimeter: return PressureUnit.TonneForcePerSquareMillimeter;
      case SerializedPressureUnit.Torr: return PressureUnit.Torr;
    }

    // Reached for any int outside 0 to 45. Unlike the forward method, it passes no parameter name
    // or value to the exception.
    throw new ArgumentOutOfRangeException();
  }
}
