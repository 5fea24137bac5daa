/*
 * Display value backed by a UnitsNet unit enum, whose unit text comes from the UnitsNet
 * abbreviation cache for the given culture. The constructor stores the formatter, culture and
 * optional edit callback, then builds Value through UpdateValue; setting ValueInUnit runs the edit
 * callback to rebuild OriginalValue and formats Value again.
 */
using System;
using System.Globalization;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using UnitsNet;

namespace TelnoRen.ViewModel
{
    /// <summary>
    /// This type requires the type unit (e.g., Speed) along with the actual type itself (e.g., <see cref="SpeedUnit"/>).
    /// </summary>
    /// <typeparam name="TTypeUnit">The type unit (e.g., <see cref="Speed"/>).</typeparam>
    /// <typeparam name="TUnit">The type (e.g., <see cref="SpeedUnit"/>).</typeparam>
    public class UnitValueUnitSystemVM<TTypeUnit, TUnit> : UnitValueBaseVM<TTypeUnit> where TTypeUnit : struct where TUnit : struct, Enum
    {
        private readonly TUnit _unit;
        private readonly Func<TTypeUnit?, TUnit, CultureInfo, string> _valueFormatter;
        private readonly CultureInfo _culture;
        private readonly Func<double, TUnit, CultureInfo, TTypeUnit> _editCallback;
        private string _value;
        private double? _valueInUnit;

        public UnitValueUnitSystemVM(string title, TTypeUnit? originalValue, TUnit unit, Func<TTypeUnit?, TUnit, double?> toDouble,
            Func<TTypeUnit?, TUnit, CultureInfo, string> valueFormatter, CultureInfo culture,
            string valuePrefix = null, string valueSuffix = null,
            string unitPrefix = null, string unitSuffix = null,
            bool isReady = true, bool isEditable = false,
            Func<double, TUnit, CultureInfo, TTypeUnit> editCallback = null)
        {
            _unit = unit;
            _valueFormatter = valueFormatter;
            _culture = culture;
            _editCallback = editCallback;
            IsEditable = isEditable;

            OriginalValue = originalValue;
            // The abbreviation is looked up for the given culture; an empty result drops the unit
            // part from Value.
            Unit = UnitAbbreviationsCache.Default.GetDefaultAbbreviation(unit, culture);
            // Computed once from the original value; afterwards only the ValueInUnit setter
            // changes it.
            _valueInUnit = toDouble(originalValue, unit);

            Title = title;

            // These must be set before the UpdateValue call below, which reads them.
            ValuePrefix = valuePrefix;
            ValueSuffix = valueSuffix;
            UnitPrefix = unitPrefix;
            UnitSuffix = unitSuffix;

            IsReady = isReady;

            // Update the value attribute.
            UpdateValue();
        }

        private void UpdateValue()
        {
            var value = _valueFormatter(OriginalValue, _unit, _culture) ?? "-";
            var valueWithPrefixAndSuffix = ValuePrefix + value + ValueSuffix;
            // For example, formatter output "12.5", ValuePrefix "~", Unit "km/h", UnitPrefix "("
            // and UnitSuffix ")" give "~12.5 (km/h)"; a null formatter result shows as "-".
            Value = string.IsNullOrEmpty(Unit) ? valueWithPrefixAndSuffix : valueWithPrefixAndSuffix + " " + UnitPrefix + Unit + UnitSuffix;
        }

        public override string Value
        {
            get => _value;
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }

        public override double ValueInUnit
        {
            get => _valueInUnit ?? default(double);
            set
            {
                this.RaiseAndSetIfChanged(ref _valueInUnit, value);
                // Runs on every set, even an unchanged one; with no edit callback OriginalValue
                // becomes default(TTypeUnit) rather than null.
                OriginalValue = _editCallback?.Invoke(value, _unit, _culture) ?? default(TTypeUnit);
                UpdateValue();
            }
        }
    }
}
