using ReactiveUI;

using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.UnitValue;

/// <summary>
/// Base for display items that are built from a struct value and a format config. The format
/// strings are fixed per subclass.
/// </summary>
public abstract class UnitValueBaseVM<TValue> :  ReactiveObject, IUnitValueVM<TValue>
  where TValue : struct
{
    private bool _isReady = default;

    ///         The UnitAbbreviation is a string which reflect the current unit, will not change after construction.
    public abstract string UnitAbbreviation { get; }

    ///         The UnitPrefix (i.e. a string to be prefixed onto the beginning of the value).
    public abstract string UnitPrefix { get; }

    ///         The UnitSuffix (i.e. a string to be suffixed onto the end of the value).
    public abstract string UnitSuffix { get; }

    /// The format provider here is basically a pre-configured static type
    public abstract IUnitValueFormatConfig<TValue> FormatConfig { get; }

    ///         The Title is a string which reflects the title of the UnitValue instance, will not change after construcion.
    public string Title { get; protected set; } = string.Empty;
    /// <summary>
    /// Raises a change notification only when the value actually changes, so bound views update
    /// once per transition.
    /// </summary>
    public bool IsReady { get => _isReady;
        set => this.RaiseAndSetIfChanged(ref _isReady, value); }

    ///         The original value that can be used by the BindingExpression.UpdateSource() method
    ///         after the binding source object has been editted.
    public TValue? OriginalValue { get; protected set; }

    ///         The value of the result as a string.
    public virtual string Value { get; set; }

    public virtual double ValueInUnit { get; set; }

    /// <summary>
    /// Returns the formatted text, so an item placed straight into a text binding shows the same
    /// string as Value.
    /// </summary>
    public override string ToString()
    {
        return Value;
    }

    /// Captures if the backing model is in 'editable' state
    public bool IsEditable { get; protected set; }
}
