using System;
using System.Threading;
using MelraLin.Utils.Extensions;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// Base for a numeric settings entry whose Value is clamped to Min..Max and reported to listeners
/// through ValueChanged unless suppressed.
/// </summary>
public abstract class SettingsEntryMinMaxValueVM<T> : ReactiveObject, ISettingsEntryMinMaxValueVM<T> where T : struct, IComparable<T>
{
    /// <summary>
    /// Passed as the second argument of ValueChanged so handlers can tell how the change arose.
    /// </summary>
    public bool Updating;
    private bool _isAvailable;
    private T _value;
    /// <summary>
    /// Starts with an empty handler so ValueChanged can be invoked without a null check.
    /// </summary>
    public event Action<T, bool> ValueChanged = (e, _) => { };
    private bool _showButtonSpinner;

    // use Increment & Interlocked.Increment to control if updating ViewModel value doesn't raise value update to hardware
    // this is to avoid cyclic updates, e.g. when updating view model with value from hw, we don't want to update hw again
    protected long SuppressValueUpdateCounter;

    public abstract SettingsEntryType EntryType { get; }

    public Func<T, T>? NewValueValidator { get; set; }

    public virtual string DisplayName { get; } = string.Empty;
    public virtual string Description { get; } = string.Empty;
    private bool _enabled = true;
    private bool _isImplemented;
    private T? _increment = default(T);
    private T? _max = default(T);
    private T? _min = default(T);
    private string _formatString = "G";
    private bool _showSlider = true;

    /// <summary>
    ///  Control the slider for this Settings value. Use the <see cref="ShowButtonSpinner"/> to control the IncrementalUpDown control.
    /// </summary>
    public bool ShowSlider
    {
        get => _showSlider;
        set => this.RaiseAndSetIfChanged(ref _showSlider, value);
    }

    /// <summary>
    ///  Controls the IncrementalUpDown for this Settings value
    /// </summary>
    public bool ShowButtonSpinner
    {
        get => _showButtonSpinner;
        set => this.RaiseAndSetIfChanged(ref _showButtonSpinner, value);
    }

    public string FormatString
    {
        get => _formatString;
        set => this.RaiseAndSetIfChanged(ref _formatString, value);
    }

    public bool Enabled
    {
        get => _enabled;
        set => this.RaiseAndSetIfChanged(ref _enabled, value);
    }

    public T? Increment
    {
        get => _increment;
        set => this.RaiseAndSetIfChanged(ref _increment, value);
    }

    public bool IsImplemented
    {
        get => _isImplemented;
        set => this.RaiseAndSetIfChanged(ref _isImplemented, value);
    }

    public bool IsAvailable
    {
        get => _isAvailable;
        set => this.RaiseAndSetIfChanged(ref _isAvailable, value);
    }

    public T? Max
    {
        get => _max;
        set => this.RaiseAndSetIfChanged(ref _max, value);
    }

    public T? Min
    {
        get => _min;
        set => this.RaiseAndSetIfChanged(ref _min, value);
    }

    public virtual T Value
    {
        get => _value;
        set
        {
            // Clamping runs only when both bounds are set; with only one of them set the value
            // passes through unchanged. With Min 0 and Max 100, a value of 150 is stored as 100.
            if (Max.HasValue && Min.HasValue)
            {
                value = value.Clamp(Min.Value, Max.Value);
            }

            // The validator runs after clamping, so whatever it returns is stored even if it falls
            // outside Min..Max.
            if (NewValueValidator != null)
            {
                value = NewValueValidator(value);
            }

            // Setting the same value again raises neither PropertyChanged nor ValueChanged.
            if (!_value.Equals(value))
            {
                this.RaiseAndSetIfChanged(ref _value, value);
                // Any positive suppression count keeps the hardware handler quiet while the view
                // model itself still updates and notifies the UI.
                if (Interlocked.Read(ref SuppressValueUpdateCounter) <= 0)
                {
                    ValueChanged(value, Updating);
                }
            }
        }
    }

    /// <summary>
    /// New entries start as implemented, available and enabled.
    /// </summary>
    public SettingsEntryMinMaxValueVM()
    {
        IsImplemented = true;
        IsAvailable = true;
        Enabled = true;
    }
}
