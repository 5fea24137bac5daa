/*
 * Enum-backed drop-down option for a data box. The view reads and writes display strings through
 * Value, which map onto EnumValue, and each assignment is forwarded to the callback.
 */
using MelraLin.MotionCatalyst.DomainModel.Text;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal class DataBoxOptionEnumVM<T> : ReactiveObject, IDataBoxOptionEnumVM<T>
where T : struct, Enum
{
    private readonly Action<T> _valueChanged;
    private T _enumValue;
    private bool _isEnabled;

    public DataBoxOptionEnumVM(Action<T> valueChanged, string name, T initialValue = default)
    {
        _valueChanged = valueChanged;

        Name = name;
        // Runs through the setter, so the callback fires during construction with the initial
        // value.
        EnumValue = initialValue;
        // Holds one display string per value from Enum.GetValues; these are the choices the view
        // lists.
        Values = new ReadOnlyCollection<string>(Enum.GetValues<T>().Select(v => v.GetStringValue()).ToList());
        IsEnabled = true;
    }

    public ReadOnlyCollection<string> Values { get; }

    public string Value
    {
        get => EnumValue.GetStringValue();
        // The incoming string is parsed back to T and assigned through EnumValue.
        set => EnumValue = value.Parse<T>();
    }

    public T EnumValue
    {
        get => _enumValue;
        set
        {
            this.RaiseAndSetIfChanged(ref _enumValue, value);
            // Raised on every set because Value is derived from EnumValue.
            this.RaisePropertyChanged(nameof(Value));
            _valueChanged(value);
        }
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
    }

    public string Name { get; }

    /// <inheritdoc/>
    public bool HasSeparatorAbove { get; init; }
}
