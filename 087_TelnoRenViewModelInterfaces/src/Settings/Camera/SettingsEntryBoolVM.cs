using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A view model for a boolean camera setting.
/// </summary>
public class SettingsEntryBoolVM : ReactiveObject, ISettingsEntryBoolVM
{
    /// <summary>
    /// Fields are written only through RaiseAndSetIfChanged, so setting a field to its current
    /// value raises no notification.
    /// </summary>
    private bool _enabled;
    private bool _value;
    private bool _isAvailable;
    /// <summary>
    /// Copied into every ValueChanged call as the second argument, so handlers can tell a
    /// programmatic refresh from a user edit; it must be set before Value is assigned to take
    /// effect.
    /// </summary>
    public bool Updating = false;
    protected long SuppressValueUpdateCounter = 0;
    private bool _isImplemented;

    /// <summary>
    /// The entry type
    /// </summary>
    public SettingsEntryType EntryType => SettingsEntryType.Bool;

    /// <summary>
    /// The setting display name
    /// </summary>
    public virtual string DisplayName { get; } = string.Empty;

    /// <summary>
    /// The setting description
    /// </summary>
    public virtual string Description { get; } = string.Empty;

    /// <summary>
    /// Constructor.
    /// </summary>
    public SettingsEntryBoolVM()
    {
        // Goes through the setters so a new entry starts available and enabled; IsImplemented is
        // left false here, unlike the list-based entries.
        IsAvailable = true;
        Enabled = true;
    }

    /// <summary>
    /// Is the setting enabled or disabled?
    /// </summary>
    public bool Enabled
    {
        get { return _enabled; }
        set { this.RaiseAndSetIfChanged(ref _enabled, value); }
    }

    /// <summary>
    /// Is the setting available in the current camera.
    /// </summary>
    public bool IsAvailable
    {
        get { return _isAvailable; }
        set { this.RaiseAndSetIfChanged(ref _isAvailable, value); }
    }

    /// <summary>
    /// Is the setting available in the application.
    /// </summary>
    public bool IsImplemented
    {
        get { return _isImplemented; }
        set { this.RaiseAndSetIfChanged(ref _isImplemented, value); }
    }

    /// <summary>
    /// The setting value
    /// </summary>
    public bool Value
    {
        get { return _value; }
        set
        {
            // The difference is checked before the assignment because RaiseAndSetIfChanged
            // overwrites the field, and after that the old value can no longer be compared.
            bool changed = _value != value;
            this.RaiseAndSetIfChanged(ref _value, value);
            if (changed)
            {
                // Raised only on a real change, so assigning true twice reaches the handler once.
                ValueChanged(value, Updating);
            }
        }
    }

    /// <summary>
    /// Event for when the value changes.
    /// </summary>
    public event Action<bool, bool> ValueChanged = (_, _) => { };
}

/// <summary>
/// A view model for a boolean camera setting.
/// </summary>
/// <typeparam name="S">Type of setting that this view model handles.</typeparam>
public sealed class SettingsEntryBoolVM<S> : SettingsEntryBoolVM
{
    /// <summary>
    /// The setting
    /// </summary>
    public S Setting { get; }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="setting">The boolean setting.</param>
    public SettingsEntryBoolVM(S setting)
    {
        Setting = setting;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="settingChangedHandler">The camera setting changed handler.</param>
    /// <param name="setting">The boolean setting.</param>
    public SettingsEntryBoolVM(IHandleValueChangedHandler<bool, S> settingChangedHandler, S setting) : this(setting)
    {
        // Subscribed after the base constructor has run, so the defaults set there never reach the
        // handler.
        ValueChanged += (value, updating) => settingChangedHandler.ValueChanged(value, Setting, updating);
    }
}
