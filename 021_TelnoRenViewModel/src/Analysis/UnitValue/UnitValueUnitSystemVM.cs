/*
 * Holds one quantity for display and editing in a unit chosen by its format config. The
 * constructor stores the config first, then derives the number in that unit and the formatted text
 * from the original value. Setting `ValueInUnit` parses the number back into the original value
 * and rebuilds the text. That keeps the number, the quantity and the text in step. The unit
 * strings and the config are read straight from the config.
 */
using MelraLin.MotionCatalyst.DomainModel;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Interfaces;
using System;
using UnitsNet;
using static UnitsNet.Length;

namespace TelnoRen.ViewModel.Analysis.UnitValue
{
    public sealed class UnitValueUnitSystemVM<TValue, TUnit> : UnitValueBaseVM<TValue>
        where TValue : struct
        where TUnit : struct, Enum
    {
        private readonly UnitValueFormatConfigWithUnits<TValue, TUnit> _formatConfig;
        private string _value;
        /// <summary>
        /// Null when the original value is null. The getter then reports 0.
        /// </summary>
        private double? _valueInUnit;

        public UnitValueUnitSystemVM(string title, TValue? originalValue,
            UnitValueFormatConfigWithUnits<TValue, TUnit> formatConfig,
            bool isReady = true, bool isEditable = false)
        {
            // Must be assigned first, because the conversion and `UpdateValue` below both read it.
            _formatConfig = formatConfig;
            IsEditable = isEditable;
            OriginalValue = originalValue;

            _valueInUnit = _formatConfig.ToDouble(originalValue, formatConfig.Unit);
            Title = title;
            IsReady = isReady;

            UpdateValue();
        }

        private void UpdateValue()
        {
            // `Value` is always rebuilt from `OriginalValue`, never from the typed number
            // directly.
            Value = _formatConfig.FormatValue(OriginalValue, true);
        }

        public override string Value
        {
            get => _value;
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }

        public override double ValueInUnit
        {
            get => _valueInUnit.GetValueOrDefault();
            set
            {
                // Stores and announces the typed number first. It then parses that number back
                // into the quantity and refreshes the text from the quantity.
                this.RaiseAndSetIfChanged(ref _valueInUnit, value);
                OriginalValue = _formatConfig.ParseDouble(value);
                UpdateValue();
            }
        }

        public override string UnitAbbreviation => _formatConfig.UnitAbbreviation;
        public override string UnitPrefix => _formatConfig.UnitPrefix;
        public override string UnitSuffix => _formatConfig.UnitSuffix;
        public override IUnitValueFormatConfig<TValue> FormatConfig => _formatConfig;
    }
}
