/*
 * Exposes a slider's range, step and enabled flag as observable properties while storing the value
 * itself in a supplied backing property. Setting Value writes through to that property, then
 * raises PropertyChanged and ValueChanged with the old and new values.
 */
using ReactiveUI;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel;

public sealed class SliderVM<TValue> : ReactiveObject, ISliderVM<TValue> where TValue : struct, IComparable, IComparable<TValue>
{
    private readonly BackingProperty<TValue> _backingProperty;
    private TValue _max;
    private TValue _min;
    private TValue _increment;
    private bool _enabled = true;
    public event SliderValueChangedEventHandler<TValue>? ValueChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="SliderVM{TValue}"/> class.
    /// </summary>
    /// <remarks>
    /// Used by Avalonia to avoid the work that it takes to set up a design-time VM
    /// </remarks>
    public SliderVM() { }

    public SliderVM(TValue minValue, TValue maxValue, TValue increment, bool isEnabled, BackingProperty<TValue> backingProperty)
    {
        _min = minValue;
        _max = maxValue;
        _increment = increment;
        _enabled = isEnabled;
        _backingProperty = backingProperty ?? throw new ArgumentNullException(nameof(backingProperty), "A backing property is required.");

        // The handler re-enters the Value setter with NewValue. The equality check there returns
        // early once the backing property holds that value, which keeps this from looping.
        ValueChanged += (_, args) =>
        {
            Value = args.NewValue;
        };
    }

    public TValue Min
    {
        get => _min;
        set => this.RaiseAndSetIfChanged(ref _min, value);
    }

    public TValue Max
    {
        get => _max;
        set => this.RaiseAndSetIfChanged(ref _max, value);
    }

    public TValue Value
    {
        get => _backingProperty.GetValue();
        set
        {
            var oldValue = _backingProperty.GetValue();
            // An unchanged value returns here, so no write and no events occur. Value is not
            // clamped to Min and Max or snapped to Increment.
            if (EqualityComparer<TValue>.Default.Equals(oldValue, value))
            {
                return;
            }

            _backingProperty.SetValue(value);
            this.RaisePropertyChanged(nameof(Value));
            ValueChanged?.Invoke(this, new SliderValueChangedEventArgs<TValue>(oldValue, value));
        }
    }

    public TValue Increment
    {
        get => _increment;
        set => this.RaiseAndSetIfChanged(ref _increment, value);
    }

    public bool Enabled
    {
        get => _enabled;
        set => this.RaiseAndSetIfChanged(ref _enabled, value);
    }
}
