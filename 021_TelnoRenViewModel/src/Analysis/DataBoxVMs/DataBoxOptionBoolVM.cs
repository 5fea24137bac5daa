/*
 * Check-box option for a data box that pushes each assigned checked state to a caller-supplied
 * callback.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal class DataBoxOptionBoolVM : ReactiveObject, IDataBoxOptionBoolVM
{
    private readonly Action<bool> _valueChanged;
    private bool _isChecked;

    private bool _isEnabled;

    public DataBoxOptionBoolVM(Action<bool> valueChanged, string name, bool isChecked = true)
    {
        _valueChanged = valueChanged;

        Name = name;
        // Goes through the setter, so the callback already runs once here with the initial value.
        IsChecked = isChecked;
        IsEnabled = true;
    }

    /// <summary>
    /// Is this check box checked
    /// </summary>
    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            this.RaiseAndSetIfChanged(ref _isChecked, value);
            // Called on every assignment, even when the value is unchanged.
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
