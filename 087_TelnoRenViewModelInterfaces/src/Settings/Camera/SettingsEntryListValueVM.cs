using System.Collections.ObjectModel;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces.Settings.Camera;

/// <summary>
/// A view model for a base list camera setting.
/// </summary>
public abstract class SettingsEntryListValueVM<T> : ReactiveObject, ISettingsEntryListValueVM<T> where T : class
{
    /// <summary>
    /// Protected so that derived constructors can seed the choices and initial value without
    /// raising notifications or ValueChanged.
    /// </summary>
    protected ReadOnlyCollection<T>? _availableValues;
    private bool _enabled = true;
    private bool _isAvailable;
    protected T? _value;
    /// <summary>
    /// Passed as the second ValueChanged argument. It must be set before Value is assigned to mark
    /// a change as an update, not a user edit.
    /// </summary>
    public bool Updating;
    private bool _isImplemented;

    /// <summary>
    /// The entry type
    /// </summary>
    public abstract SettingsEntryType EntryType { get; }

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
    public SettingsEntryListValueVM()
    {
        IsAvailable = true;
        // Unlike the boolean entry, list entries start marked implemented.
        IsImplemented = true;
        Enabled = true;
    }

    /// <summary>
    /// The available values for the setting.
    /// </summary>
    public ReadOnlyCollection<T>? AvailableValues
    {
        get { return _availableValues; }
        set { this.RaiseAndSetIfChanged(ref _availableValues, value); }
    }

    /// <summary>
    /// Is the setting enabled or disabled?
    /// </summary>
    public bool Enabled
    {
        get => _enabled;
        set => this.RaiseAndSetIfChanged(ref _enabled, value);
    }

    /// <summary>
    /// Is the setting implemented in the application?
    /// </summary>
    public bool IsImplemented
    {
        get => _isImplemented;

        set => this.RaiseAndSetIfChanged(ref _isImplemented, value);
    }

    /// <summary>
    /// Is the setting available in the current camera.
    /// </summary>
    public bool IsAvailable
    {
        get => _isAvailable;
        set => this.RaiseAndSetIfChanged(ref _isAvailable, value);
    }

    /// <summary>
    /// The current setting value
    /// </summary>
    public T? Value
    {
        get
        {
            return _value;
        }
        set
        {
            // The default comparer treats two nulls as equal, so clearing an already empty value
            // does not raise ValueChanged.
            bool changed = !EqualityComparer<T>.Default.Equals(_value, value);
            this.RaiseAndSetIfChanged(ref _value, value);
            if (changed)
            {
                // Handlers receive the new value, which may be null when the selection is cleared.
                ValueChanged(value, Updating);
            }
        }
    }

    /// <summary>
    /// Event for when the value changes.
    /// </summary>
    public event Action<T?, bool> ValueChanged = (_, _) => { };
}
