namespace TelnoRen.Model.Interfaces;

/// <summary>
/// Configurations for formatting an entity that contain a value of generic type TValue. Since unit is constant, 
/// the presence of this configuration is implicitly dependent on the unit of the value.
/// </summary>
public interface IUnitValueFormatConfig<TValue> : IUnitValueFormatConfig where TValue : struct
{
    /// <summary>
    /// A null value is allowed and passed through to the formatter.
    /// </summary>
    string FormatValue(TValue? originalValue, bool appendUnit);

    /// <summary>
    /// Returns null when the input value is null.
    /// </summary>
    double? ToDouble(TValue? originalValue);
}
