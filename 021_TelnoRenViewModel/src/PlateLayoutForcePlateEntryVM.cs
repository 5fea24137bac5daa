/*
 * Builds the view-model for one force-plate slot on the plate layout. It picks a localized label,
 * keeps the assigned plate's identifier and settings, and turns the offered plates into a flat
 * device list and a nested context menu whose items reassign the slot through the device layout
 * model. When a set of connected device ids is given, only plates whose string id is in that set
 * are offered. The menus are fixed at construction, while IsAssignedDeviceConnected reads the
 * stored set on each call.
 */
using System.Collections.ObjectModel;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using Platform = TelnoRen.Model.Interfaces.Platform;

namespace TelnoRen.ViewModel;

public sealed class PlateLayoutForcePlateEntryVM
    : PlateLayoutEntryVM, IPlateLayoutDeviceEntryVM<ForcePlateIdentifier>
{
    /// <summary>
    /// Null means no filtering: every plate is offered and the assigned plate always counts as
    /// connected.
    /// </summary>
    private readonly IReadOnlySet<string>? _connectedDeviceIds;

    /// <summary>
    /// Label choice: an explicit displayName wins. Otherwise a blank or whitespace settings Name
    /// gives the no-serial label, and any other Name is formatted into the force-plate label. For
    /// example, displayName null and Name "1234" give the formatted label with 1234.
    /// </summary>
    public PlateLayoutForcePlateEntryVM(
        ForcePlateIdentifier identifier,
        Guid layoutDeviceId,
        RectWithUnits rectLocalForce,
        ForcePlateSettings forcePlateSettings,
        IReadOnlyCollection<ForcePlateIdentifier> forcePlateIdentifiers,
        IDeviceLayoutModel deviceLayoutModel,
        PlateSlotAssignment? slotAssignment = null,
        Guid? stationId = null,
        IReadOnlySet<string>? connectedDeviceIds = null,
        string? displayName = null)
        : base(displayName is { } d
                   ? Platform.Loc.Service.GetFormattedString("SensorPlate.Label.ForcePlateName", d)
                   : string.IsNullOrWhiteSpace(forcePlateSettings.Name)
                       ? Platform.Loc.Service.GetString("SensorPlate.Label.ForcePlateNameNoSerial")
                       : Platform.Loc.Service.GetFormattedString("SensorPlate.Label.ForcePlateName", forcePlateSettings.Name),
               rectLocalForce, [layoutDeviceId], slotAssignment: slotAssignment)
    {
        ArgumentNullException.ThrowIfNull(forcePlateIdentifiers);
        ArgumentNullException.ThrowIfNull(deviceLayoutModel);
        _connectedDeviceIds = connectedDeviceIds;
        // Identifier must be set before BuildDeviceMenuItems and the menu loop, which compare each
        // plate against it to mark the current assignment.
        Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        ForcePlateSettings = forcePlateSettings;

        // Matching is by ToStringId. With identifiers A, B and C and a connected set holding only
        // B's string id, the list is just [B]. The spread copies the filter result once instead of
        // re-running the query on each enumeration.
        IReadOnlyCollection<ForcePlateIdentifier> connectedForcePlates = connectedDeviceIds is not null
            ? [.. forcePlateIdentifiers.Where(fp => connectedDeviceIds.Contains(fp.ToStringId()))]
            : forcePlateIdentifiers;
        DeviceMenuItems = BuildDeviceMenuItems(connectedForcePlates, layoutDeviceId, deviceLayoutModel, slotAssignment, stationId);

        DelegatedMenuItem forcePlateMenu = new("Force Plates");
        if (connectedForcePlates.Count == 0)
        {
            forcePlateMenu.Children.Add(new DelegatedMenuItem("No force plates connected"));
        }
        else
        {
            // A plate is checked and selected only when the slot has an assignment and the plate
            // equals Identifier. With no slot assignment nothing is checked, even if the
            // identifier matches.
            foreach (ForcePlateIdentifier fpId in connectedForcePlates)
            {
                forcePlateMenu.Children.Add(new DelegatedMenuItem(DeviceDisplayNameFormatter.GetFullName(fpId))
                {
                    Command = CreateAssignDeviceCommand(() => deviceLayoutModel.SetLayoutIdDevice(layoutDeviceId, fpId, stationId)),
                    IsSelected = slotAssignment != null && Identifier?.Equals(fpId) == true,
                    IsChecked = slotAssignment != null && Identifier?.Equals(fpId) == true
                });
            }
        }
        ObservableCollection<IDelegatedMenuItem> items =
        [
            new DelegatedMenuItem("Select layout device"),
            forcePlateMenu
        ];
        ContextMenuItems = new ReadOnlyObservableCollection<IDelegatedMenuItem>(items);
    }

    public override ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; }
    public override IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; }
    public ForcePlateIdentifier Identifier { get; }
    public ForcePlateSettings ForcePlateSettings { get; }

    public override string IdentifierText => $"ForcePlate: {Identifier}";

    public override bool IsAssignedDeviceConnected =>
        _connectedDeviceIds is null || _connectedDeviceIds.Contains(Identifier.ToStringId());

    private List<DeviceMenuItemVM> BuildDeviceMenuItems(
        IReadOnlyCollection<ForcePlateIdentifier> forcePlateIdentifiers,
        Guid layoutDeviceId,
        IDeviceLayoutModel deviceLayoutModel,
        PlateSlotAssignment? slotAssignment,
        Guid? stationId)
    {
        List<DeviceMenuItemVM> items = new(forcePlateIdentifiers.Count);
        foreach (ForcePlateIdentifier fpId in forcePlateIdentifiers)
        {
            // This uses the same selection rule as the context menu, so both menus agree on the
            // current plate. Each lambda captures its own fpId, so each command targets its own
            // plate.
            bool isSelected = slotAssignment != null && Identifier?.Equals(fpId) == true;
            var command = CreateAssignDeviceCommand(() => deviceLayoutModel.SetLayoutIdDevice(layoutDeviceId, fpId, stationId));
            items.Add(new DeviceMenuItemVM(DeviceDisplayNameFormatter.GetFullName(fpId), fpId.ToStringId(), DeviceKind.ForcePlate, isSelected, command));
        }
        return items;
    }
}
