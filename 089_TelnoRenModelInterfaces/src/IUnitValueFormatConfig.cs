namespace TelnoRen.Model.Interfaces;

/// <summary>
/// Configurations for formatting a double value with its unit. Since unit is constant, the presence of this 
/// configuration is implicitly dependent on the unit of the value.
/// </summary>
public interface IUnitValueFormatConfig
{
    /// <summary>
    /// FormatValue adds the unit around the value unless appendUnit is false.
    /// </summary>
    string FormatValue(double originalValue, bool appendUnit = true);

    string UnitAbbreviation { get; }
    string UnitPrefix { get; }
    string UnitSuffix { get; }
    string ValuePrefix { get; }
    string ValueSuffix { get; }
}
