/*
 * Presents a fixed array of objects as a list of display strings, so that a string-based choice
 * can drive an object-typed selection. The constructor builds Values with valueToString and sets
 * the starting string through the Value setter. That setter maps the chosen string back to its
 * object by position, reports the object to the callback and stores it in ObjectValue.
 */
using System.Collections.ObjectModel;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class DataBoxOptionObjectEnumVM<T> : ReactiveObject, IDataBoxOptionEnumVM
    where T : class
{
    private readonly Action<T> _valueChanged;
    private string _value;
    private bool _isEnabled = true;
    private readonly T[] _values;
    private readonly Func<T, string> _valueToString;

    public DataBoxOptionObjectEnumVM(
        Action<T> valueChanged,
        T[] values,
        Func<T, string> valueToString,
        string name,
        T? initialValue = null)
    {
        _valueChanged = valueChanged ?? throw new ArgumentNullException(nameof(valueChanged));
        _values = values ?? throw new ArgumentNullException(nameof(values));
        _valueToString = valueToString ?? throw new ArgumentNullException(nameof(valueToString));
        Name = name;
        Values = new ReadOnlyCollection<string>(values.Select(valueToString).ToArray());

        // Assigning through the Value setter means valueChanged already runs during construction
        // when the initial object's string is in Values; if it is not, the callback is skipped and
        // ObjectValue is set directly below.
        if (initialValue is not null)
        {
            Value = valueToString(initialValue);
            ObjectValue = initialValue;
        }
        else if (values.Length > 0)
        {
            Value = valueToString(values[0]);
            ObjectValue = values[0];
        }
    }

    public string Value
    {
        get => _value;
        set
        {
            this.RaiseAndSetIfChanged(ref _value, value);
            // IndexOf returns the first match, so objects sharing a display string always resolve
            // to the earliest one; a string not in Values is still stored but leaves ObjectValue
            // and the callback untouched.
            var index = Values.IndexOf(value);
            if (index >= 0 && index < _values.Length)
            {
                var item = _values[index];
                var newValue = _valueToString(item);
                if (newValue != value)
                {
                    _value = newValue;
                    this.RaisePropertyChanged(nameof(Value));
                }

                // Runs for every matched assignment, even when the string equals the current
                // value.
                _valueChanged(item);
                ObjectValue = item;
            }
        }
    }

    public T? ObjectValue { get; private set; }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
    }
    public string Name { get; }
    public ReadOnlyCollection<string> Values { get; }
    public bool HasSeparatorAbove { get; init; }
}
