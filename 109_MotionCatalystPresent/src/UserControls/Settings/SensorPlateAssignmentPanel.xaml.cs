/*
 * Turns a device picked in a slot's dropdown into a user-sourced slot assignment and passes it to
 * the station's assign-to-slot command, logging any failure.
 */
using System;
using System.Windows.Controls;
using MotionCatalyst.Present.UserControls.Settings;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace MotionCatalyst.Present.UserControls.Settings;

/// <summary>
/// Slot assignment panel. Shows each slot with its layout position and a
/// per-slot dropdown of devices. Selecting a device fires the station's
/// <c>AssignToSlotCommand</c> with a user-sourced assignment for that slot.
/// </summary>
public sealed partial class SensorPlateAssignmentPanel : UserControl
{
    public SensorPlateAssignmentPanel()
    {
        InitializeComponent();
    }

    private void SlotDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Cleared selections, non-string items and re-picks of the device the slot already holds
        // are all ignored, so only real changes reach the command.
        if (e.AddedItems.Count == 0) return;
        if (sender is not ComboBox combo) return;
        if (combo.DataContext is not SlotDeviceOption option) return;
        if (e.AddedItems[0] is not string newDeviceId) return;
        if (newDeviceId == option.SelectedDeviceId) return;

        if (DataContext is not ISensorPlateSettingsVM vm) return;

        var command = vm.StationConfiguration.PlateAssignment.AssignToSlotCommand;
        // An empty layout position id is sent as null rather than as Guid.Empty.
        var slotId = option.LayoutPositionId == Guid.Empty ? (Guid?)null : option.LayoutPositionId;
        var assignment = new PlateSlotAssignment(
            DeviceIdentifier: newDeviceId,
            LayoutPositionId: slotId,
            PositionName: option.PositionName,
            Source:     PlateSlotSource.User,
            AssignedAtUtc: DateTime.UtcNow,
            Confidence: null,
            IsPressurePad: option.IsPressurePad);

        // Errors from the command's result are logged to the Present log instead of being
        // rethrown, and successful results are ignored.
        command.Execute(assignment).Subscribe(_ => { }, ex => Log.Present.Error(ex, "Slot assignment failed"));
    }
}
