/*
 * Display value whose unit is a plain string; the constructor formats Value once from its
 * arguments, so later changes to ValueInUnit or the prefix properties do not reformat it.
 */
using System;
using System.Globalization;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel
{
    public class UnitValueVM<TValue> : UnitValueBaseVM<TValue> where TValue : struct
    {
        public UnitValueVM(string title, TValue? originalValue, string unit, 
            Func<TValue?, double?> toDouble, Func<TValue?, CultureInfo, string> valueFormatter, CultureInfo culture,
            string valuePrefix = null, string valueSuffix = null,
            string unitPrefix = null, string unitSuffix = null,
            bool isReady = true)
        {
            Unit = unit;
            OriginalValue = originalValue;
            ValueInUnit = toDouble(originalValue) ?? default(double);

            var value = valueFormatter(originalValue, culture) ?? "-";
            var valueWithPrefixAndSuffix = valuePrefix + value + valueSuffix;
            Value = string.IsNullOrEmpty(Unit) ? valueWithPrefixAndSuffix : valueWithPrefixAndSuffix + " " + unitPrefix + Unit + unitSuffix;

            Title = title;

            ValuePrefix = valuePrefix;
            ValueSuffix = valueSuffix;
            UnitPrefix = unitPrefix;
            UnitSuffix = unitSuffix;

            IsReady = isReady;
        }

        public static UnitValueVM<TValue> GetEmpty(string title = null)
        {
            // Gives an empty unit and a formatter returning null, so Value is "-" and ValueInUnit
            // is 0; the null culture is never read by those lambdas.
            return new UnitValueVM<TValue>(title, null, "", v => null, (v, c) => null, null);
        }
    }
}
