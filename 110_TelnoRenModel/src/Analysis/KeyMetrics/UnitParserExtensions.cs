using System;
using System.Linq;
using UnitsNet;

namespace TelnoRen.Model.Analysis.KeyMetrics;

/// <summary>
/// Unit lookup by quantity name and abbreviation, for unit names read from the metric definitions.
/// </summary>
public static class UnitParserExtensions
{
    /// <summary>
    /// The unit of the quantity named <paramref name="quantityName"/> (e.g. "Length") whose
    /// abbreviation is <paramref name="unitAbbreviation"/> (e.g. "cm"). Throws when the quantity
    /// is unknown or has no unit with that abbreviation.
    /// </summary>
    public static UnitInfo GetUnitFromAbbreviation(this UnitParser parser, string quantityName, string unitAbbreviation)
    {
        ArgumentNullException.ThrowIfNull(parser);
        if (!Quantity.ByName.TryGetValue(quantityName, out var quantityInfo))
        {
            throw new ArgumentException($"Unknown quantity '{quantityName}'.", nameof(quantityName));
        }

        Enum unit = parser.Parse(unitAbbreviation, quantityInfo.UnitType);
        return quantityInfo.UnitInfos.First(u => Equals(u.Value, unit));
    }
}
