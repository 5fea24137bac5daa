using ReactiveUI;
using TelnoRen.Model.Interfaces;
using UnitsNet;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Unit value vm. Used to give UnitsNet a UI representation.
    /// </summary>
    public interface IUnitValueVM
        : IReactiveObject
    {
        /// <summary>
        /// Has valid value?
        /// </summary>
        bool IsReady { get; set; }

        /// <summary>
        /// Title of this value.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets the current value formatted with both value and abbreviation/symbol
        /// </summary>
        string Value { get; }
        
        /// <summary>
        /// Gets or sets the value in the specified units.
        /// </summary>
        double ValueInUnit { get; set; }

        /// <summary>
        /// To string.
        /// </summary>
        string ToString();

        /// <summary>
        /// Whether ValueInUnit may be edited from the UI.
        /// </summary>
        bool IsEditable { get; }

        /// <summary>
        /// Abbreviation of the unit used by this value VM.
        /// </summary>
        string UnitAbbreviation { get; }

        /// <summary>
        /// The prefix to use before the value.
        /// </summary>
        string UnitPrefix { get; }

        /// <summary>
        /// The suffix to use after the value.
        /// </summary>
        string UnitSuffix { get; }
    }

    /// <summary>
    /// Unit value VM
    /// </summary>
    /// <typeparam name="TValue">The type of value to use, such as a double</typeparam>
    public interface IUnitValueVM<TValue>
        : IUnitValueVM
        where TValue : struct
    {
        /// <summary>
        /// Get original double value.
        /// </summary>
        TValue? OriginalValue { get; }

        /// <summary>
        /// Gets the format config.
        /// </summary>
        IUnitValueFormatConfig<TValue> FormatConfig { get; }
    }
}
