using System.Windows.Input;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware;

/// <summary>
/// View model for a single device entry in the Assign menu. One per port handle the user can
/// assign to the custom kit, grouped by <see cref="DeviceKind"/> in the panel.
/// </summary>
public class DeviceMenuItemVM : ReactiveObject
{
    /// <summary>
    /// Seeded directly in the constructor so that construction raises no change notification.
    /// </summary>
    private bool _isChecked;

    public string DisplayName { get; }

    public string DeviceId { get; }

    public DeviceKind Kind { get; }

    /// <summary>True when a role in the in-progress custom kit equals <see cref="DeviceId"/>.</summary>
    public bool IsChecked
    {
        get => _isChecked;
        set => this.RaiseAndSetIfChanged(ref _isChecked, value);
    }

    /// <summary>
    /// The command is supplied by the owner, so all items can share one command.
    /// </summary>
    public ICommand AssignCommand { get; }

    public DeviceMenuItemVM(string displayName, string deviceId, DeviceKind kind, bool isChecked, ICommand assignCommand)
    {
        this.DisplayName = displayName;
        this.DeviceId = deviceId;
        this.Kind = kind;
        this._isChecked = isChecked;
        this.AssignCommand = assignCommand;
    }
}
