using System;
using System.Globalization;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Entries
{
    /// <summary>
    /// Holds a value of any struct quantity together with its unit type. TUnit must be a
    /// comparable, formattable struct such as an enum.
    /// </summary>
    public sealed class UnitValueUnitSystem<TValue, TUnit> : IUnitValue where TValue : struct where TUnit : struct, IComparable, IFormattable
    {
        /// <summary>
        /// The value stays read-only unless isEditable is set. The edit callback may be null even
        /// when isEditable is true.
        /// </summary>
        public UnitValueUnitSystem(string title, TValue? value, bool isEditable = false, Func<double, TUnit, CultureInfo, TValue> editCallback = null)
        {
            Title = title;
            Value = value;
            IsEditable = isEditable;
            EditCallback = editCallback;
        }

        /// <summary>
        /// The callback used to convert the edited value from UI to model.
        /// </summary>
        public Func<double, TUnit, CultureInfo, TValue> EditCallback { get; }

        /// <summary>
        /// Determines if the <see cref="Value"/> is editable or not. 
        /// </summary>
        public bool IsEditable { get; }

        /// <inheritdoc />
        public string Title { get; }

        /// <summary>
        /// A null value means the quantity is not available.
        /// </summary>
        public TValue? Value { get; }
    }
}
