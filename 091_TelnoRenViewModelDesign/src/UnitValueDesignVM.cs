/*
 * Provides static, display-only unit values for design-time views. The generic class stores
 * whatever text, unit and numbers its constructor receives, and the double-based subclass either
 * forwards those arguments or supplies a "50.4" Kg sample. Only IsReady raises change
 * notifications; Clear wipes the text and original value without notifying.
 */
using System;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Helper class to just view the value.
    /// </summary>
    public sealed class UnitValueDesignVM : UnitValueDesignVM<double>
    {
        /// <summary>
        /// Sample for parameterless construction: OriginalValue and ValueInUnit are both 1,
        /// independent of the "50.4" display text.
        /// </summary>
        public UnitValueDesignVM()
            : base("50.4", "Kg", 1, 1, "Title", "ValuePrefix", "ValueSuffix", true)

        { }

        public UnitValueDesignVM(string value, string unit, double originalValue, double valueInUnit, string title = "", string valuePrefix = null, string valueSuffix = null, bool isReady = true)
            : base(value, unit, originalValue, valueInUnit, title, valuePrefix, valueSuffix, isReady)
        {
        }
    }
    /// <summary>
    /// Helper class to just view the value.
    /// </summary>
    public class UnitValueDesignVM<TValue> : ReactiveUI.ReactiveObject, 
        IUnitValueVM<TValue> where TValue : struct
    {
        private bool _isReady;
        
        public UnitValueDesignVM(string value, string unit, TValue originalValue, double valueInUnit, string title = "", string valuePrefix = null, string valueSuffix = null, bool isReady = true)
        {
            OriginalValue = originalValue;
            ValueInUnit = valueInUnit;
            Title = title;
            ValuePrefix = valuePrefix;
            ValueSuffix = valueSuffix;
            UnitPrefix = string.Empty;
            UnitAbbreviation = unit;
            // A null display string becomes empty here, so a freshly built instance never exposes
            // a null Value.
            Value = value ?? string.Empty;
            IsReady = isReady;
            FormatConfig = null;
        }
        public bool IsReady
        {
            get { return _isReady; }
            // RaiseAndSetIfChanged stores the value and raises PropertyChanged only when it
            // differs from the current one.
            set { this.RaiseAndSetIfChanged(ref _isReady, value, "IsReady"); }
        }
        public TValue? OriginalValue { get; private set; }
        
        public IUnitValueFormatConfig<TValue> FormatConfig { get; }
        public string Title { get; }
        public string UnitAbbreviation { get; private set; }
        public string UnitPrefix { get; set; }
        public string UnitSuffix { get; set; }
        public string Value { get; set; }
        public double ValueInUnit { get; set; }
        public string ValuePrefix { get; private set; }
        public string ValueSuffix { get; private set; }

        /// <summary>
        /// Leaves Title, ValueInUnit, UnitPrefix, UnitSuffix and IsReady untouched, and raises no
        /// change notification.
        /// </summary>
        public void Clear()
        {
            OriginalValue = null;
            UnitAbbreviation = null;
            Value = null;
            ValuePrefix = null;
            ValueSuffix = null;
        }

        public override string ToString()
        {
            // Throws on any string conversion, steering bindings to Value as the exception message
            // states.
            throw new InvalidOperationException("Bind to IUnitValueVM.Value instead of IUnitValueVM");
        }

        public bool IsEditable { get; set; }
    }
}
