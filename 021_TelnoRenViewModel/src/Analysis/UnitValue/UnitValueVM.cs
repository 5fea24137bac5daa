/*
 * Holds a read-only display value for a quantity that has no unit switching. The constructor
 * computes the number and the formatted text once from the original value, and nothing here
 * changes them later. A null original value gives a `ValueInUnit` of 0.
 */
using TelnoRen.Model.Interfaces;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Analysis.UnitValue
{
    public sealed class UnitValueVM<TValue> : UnitValueBaseVM<TValue>
        where TValue : struct
    {
        private readonly IUnitValueFormatConfig<TValue> _formatConfig;

        public UnitValueVM(string title, TValue? originalValue,
            IUnitValueFormatConfig<TValue> formatConfig, bool isReady = true)
        {
            _formatConfig = formatConfig;
            OriginalValue = originalValue;
            // `GetValueOrDefault` turns a null conversion into 0.
            ValueInUnit = formatConfig.ToDouble(originalValue).GetValueOrDefault();
            Value = formatConfig.FormatValue(originalValue, true);
            Title = title;
            IsReady = isReady;
        }

        public override string UnitAbbreviation => _formatConfig.UnitAbbreviation;
        /// <summary>
        /// Reads `UnitAbbreviation` from the config, the same as the property above.
        /// </summary>
        public override string UnitPrefix => _formatConfig.UnitAbbreviation;
        public override string UnitSuffix => _formatConfig.UnitAbbreviation;
        public override IUnitValueFormatConfig<TValue> FormatConfig => _formatConfig;
    }
}
