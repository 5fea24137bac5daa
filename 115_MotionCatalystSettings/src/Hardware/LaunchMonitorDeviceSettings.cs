using MelraLin.Collect.Core.LaunchMonitor;

namespace MotionCatalyst.Settings.Hardware;

/// <summary>
/// Launch monitor settings
/// </summary>
public sealed class LaunchMonitorDeviceSettings : System.IEquatable<LaunchMonitorIdentifier>
{
    private bool _isEnabled;

    /// <summary>
    /// reflects the settings of the plates
    /// </summary>
    public event System.Action<bool> EnabledChanged;

    public LaunchMonitorDeviceSettings() { }

    public LaunchMonitorDeviceSettings(LaunchMonitorIdentifier id) : this()
    {
        // Only the string form of the identifier is kept, and the implicit cast below rebuilds the
        // identifier from it.
        Id = id.ToStringId();
    }

    public bool IsEnabled
    {
        get { return _isEnabled; }
        set
        {
            // Setting the same value raises no EnabledChanged event.
            if (_isEnabled == value)
            {
                return;
            }

            _isEnabled = value;
            EnabledChanged?.Invoke(value);
        }
    }

    public string Id { get; set; }

    /// <summary>
    /// Standard equality function
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool Equals(LaunchMonitorIdentifier other)
    {
        if (other is null)
        {
            return false;
        }

        // The comparison is ordinal on the string id, and a settings object with a null Id never
        // matches.
        return other.ToStringId().Equals(Id);
    }

    /// <summary>
    /// Cast to id
    /// </summary>
    /// <param name="ppSettings"></param>
    public static implicit operator LaunchMonitorIdentifier(LaunchMonitorDeviceSettings ppSettings)
    {
        // A null settings object makes this throw on the Id access.
        return LaunchMonitorIdentifier.FromStringId(ppSettings.Id);
    }
}
