/*
 * Three immutable records turn numbers into display text. The text is made of a value prefix, the
 * formatted value and a value suffix, then optionally a space and the unit abbreviation wrapped in
 * its own prefix and suffix. The caller supplies the formatting and conversion delegates, and each
 * call passes them the stored culture. The two generic records also convert between doubles and a
 * value type. The last record takes its abbreviation from UnitsNet, based on an enum unit.
 */
using System;
using System.Globalization;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.UnitValue;

/// <summary>
/// Handles a value type with a fixed abbreviation. FormatValue(double) first converts through
/// ParseDouble and then formats the nullable result.
/// </summary>
public sealed record UnitValueFormatConfig<TValue> : IUnitValueFormatConfig<TValue> where TValue : struct
{
	private readonly CultureInfo _culture;
	private readonly Func<double, CultureInfo, TValue?> _fromDouble;
	private readonly Func<TValue?, CultureInfo, string?> _valueFormatter;

	public UnitValueFormatConfig(string unitAbbreviation,
	                             Func<TValue, double> toDouble,
	                             Func<double, CultureInfo, TValue?> fromDouble,
	                             Func<TValue?, CultureInfo, string?> valueFormatter,
	                             CultureInfo culture,
	                             string? valuePrefix = null,
	                             string? valueSuffix = null,
	                             string? unitPrefix = null,
	                             string? unitSuffix = null)
	{
		ToDouble = toDouble;
		_valueFormatter = valueFormatter;
		_culture = culture;
		_fromDouble = fromDouble;
		UnitAbbreviation = unitAbbreviation;
		ValuePrefix = valuePrefix;
		ValueSuffix = valueSuffix;
		UnitPrefix = unitPrefix;
		UnitSuffix = unitSuffix;
	}

	public Func<TValue, double> ToDouble { get; }

	public string UnitAbbreviation { get; }

	public string? UnitPrefix { get; }

	public string? UnitSuffix { get; }

	public string? ValuePrefix { get; }

	public string? ValueSuffix { get; }

	public string FormatValue(double originalValue, bool appendUnit = true)
	{
		// ParseDouble here replaces null with default(TValue), so the value it hands on always has
		// a value.
		TValue? value = ParseDouble(originalValue);
		return FormatValue(value, appendUnit);
	}

	public string FormatValue(TValue? originalValue, bool appendUnit = true)
	{
		// If the formatter returns null, a dash is shown and still wrapped. For example,
		// ValuePrefix "~" with abbreviation "kg" gives "~- kg".
		var unformattedValue = _valueFormatter(originalValue, _culture) ?? "-";
		string value = ValuePrefix + unformattedValue + ValueSuffix;
		// The unit part is added only when the abbreviation is non-empty and appendUnit is true.
		// For example, value "5" with abbreviation "m" and no unit prefix or suffix gives "5 m",
		// because null parts concatenate as empty strings.
		return string.IsNullOrEmpty(UnitAbbreviation) || !appendUnit ? value : $"{value} {UnitPrefix}{UnitAbbreviation}{UnitSuffix}";
	}

	public TValue? ParseDouble(double value)
	{
		if (_fromDouble == null)
		{
			// If no fromDouble delegate was supplied, parsing throws instead of returning null.
			throw new NotImplementedException();
		}

		// A null from the delegate becomes default(TValue), which is 0 for numeric structs.
		return _fromDouble(value, _culture) ?? default(TValue);
	}

	double? IUnitValueFormatConfig<TValue>.ToDouble(TValue? originalValue)
	{
		if (!originalValue.HasValue)
		{
			return null;
		}

		return ToDouble(originalValue.Value);
	}
}

/// <summary>
/// Formats doubles directly, with no conversion delegates.
/// </summary>
public sealed record UnitValueFormatConfig : IUnitValueFormatConfig
{
	private readonly CultureInfo _culture;
	private readonly Func<double?, CultureInfo, string?> _valueFormatter;

	public UnitValueFormatConfig(string unitAbbreviation,
	                             Func<double?, CultureInfo, string?> valueFormatter,
	                             CultureInfo culture,
	                             string? valuePrefix = null,
	                             string? valueSuffix = null,
	                             string? unitPrefix = null,
	                             string? unitSuffix = null)
	{
		_valueFormatter = valueFormatter;
		_culture = culture;
		UnitAbbreviation = unitAbbreviation;
		ValuePrefix = valuePrefix;
		ValueSuffix = valueSuffix;
		UnitPrefix = unitPrefix;
		UnitSuffix = unitSuffix;
	}

	public string UnitAbbreviation { get; }

	public string? UnitPrefix { get; }

	public string? UnitSuffix { get; }

	public string? ValuePrefix { get; }

	public string? ValueSuffix { get; }

	public string FormatValue(double originalValue, bool appendUnit = true)
	{
		// The double is passed as double?, so the formatter always receives a value here.
		string unformattedValue = _valueFormatter(originalValue, _culture) ?? "-";
		string value = ValuePrefix + unformattedValue + ValueSuffix;
		return string.IsNullOrEmpty(UnitAbbreviation) || !appendUnit ? value : $"{value} {UnitPrefix}{UnitAbbreviation}{UnitSuffix}";
	}
}

/// <summary>
/// The enum unit supplies the abbreviation and is also passed to every delegate.
/// </summary>
public sealed record UnitValueFormatConfigWithUnits<TValue, TUnit> : IUnitValueFormatConfig<TValue> where TValue : struct where TUnit : struct, Enum
{
	private readonly CultureInfo _culture;
	private readonly Func<double, TUnit, CultureInfo, TValue> _fromDouble;
	private readonly Func<TValue?, TUnit, CultureInfo, string?> _valueFormatter;

	public UnitValueFormatConfigWithUnits(TUnit unit,
	                                      Func<TValue?, TUnit, double?> toDouble,
	                                      Func<double, TUnit, CultureInfo, TValue> fromDouble,
	                                      Func<TValue?, TUnit, CultureInfo, string?> valueFormatter,
	                                      CultureInfo culture,
	                                      string? valuePrefix = null,
	                                      string? valueSuffix = null,
	                                      string? unitPrefix = null,
	                                      string? unitSuffix = null)
	{
		Unit = unit;
		ToDouble = toDouble;
		_valueFormatter = valueFormatter;
		_culture = culture;
		_fromDouble = fromDouble;
		// The abbreviation is looked up once, here, from the UnitsNet default setup in the given
		// culture, so it does not follow later culture changes.
		UnitAbbreviation = UnitsNet.UnitsNetSetup.Default.UnitAbbreviations.GetDefaultAbbreviation(unit, culture);
		ValuePrefix = valuePrefix;
		ValueSuffix = valueSuffix;
		UnitPrefix = unitPrefix;
		UnitSuffix = unitSuffix;
	}

	public Func<TValue?, TUnit, double?> ToDouble { get; }

	public TUnit Unit { get; }

	public string UnitAbbreviation { get; }

	public string? UnitPrefix { get; }

	public string? UnitSuffix { get; }

	public string? ValuePrefix { get; }

	public string? ValueSuffix { get; }

	public string FormatValue(TValue? originalValue, bool appendUnit = true)
	{
		string unformattedValue = _valueFormatter(originalValue, Unit, _culture) ?? "-";
		string value = ValuePrefix + unformattedValue + ValueSuffix;
		return string.IsNullOrEmpty(UnitAbbreviation) || !appendUnit ? value : $"{value} {UnitPrefix}{UnitAbbreviation}{UnitSuffix}";
	}

	double? IUnitValueFormatConfig<TValue>.ToDouble(TValue? originalValue)
	{
		if (!originalValue.HasValue)
		{
			return null;
		}

		// The configured Unit is passed along, so the delegate converts in that unit. The delegate
		// may itself return null.
		return ToDouble(originalValue.Value, Unit);
	}

	/// <summary>
	/// Returns null instead of text when ParseDouble yields no value. Otherwise it formats the
	/// unwrapped value.
	/// </summary>
	public string? FormatValue(double originalValue, bool appendUnit = true)
	{
		TValue? value = ParseDouble(originalValue);
		return value.HasValue ? FormatValue(value.Value, appendUnit) : null;
	}

	public TValue? ParseDouble(double value)
	{
		if (_fromDouble == null)
		{
			throw new NotImplementedException();
		}

		// The delegate returns a plain TValue, which is wrapped as nullable on return and receives
		// the configured Unit.
		return _fromDouble(value, Unit, _culture);
	}
}
