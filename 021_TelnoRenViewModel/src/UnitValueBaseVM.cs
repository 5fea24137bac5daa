/*
 * Base for display values that pair a formatted string with a unit and optional prefixes and
 * suffixes, filled in by subclasses through protected setters.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel
{
    public abstract class UnitValueBaseVM<TValue> : ReactiveObject, IUnitValueVM<TValue> where TValue : struct
    {
        private bool _isReady;

        /// <summary>
        /// Only IsReady raises change notifications here; Value and ValueInUnit are virtual so
        /// subclasses can add them.
        /// </summary>
        public bool IsReady
        {
            get => _isReady;
            set => this.RaiseAndSetIfChanged(ref _isReady, value);
        }

        public TValue? OriginalValue { get; protected set; }

        public string Title { get; protected set; }

        public string Unit { get; protected set; }

        public string UnitPrefix { get; protected set; }

        public string UnitSuffix { get; protected set; }

        public virtual string Value { get; set; }

        public virtual double ValueInUnit { get; set; }

        public string ValuePrefix { get; protected set; }

        public string ValueSuffix { get; protected set; }

        /// <summary>
        /// Converted to a string, the object shows its formatted Value.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }

        public bool IsEditable { get; protected set; }
    }
}
