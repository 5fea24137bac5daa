/*
 * Builds the view-model for one pressure-pad slot on the plate layout without any connected-device
 * filtering, so every given pad identifier is offered. The label is always the same localized
 * pressure-pad string. The constructor fills a flat device list and a nested context menu whose
 * pad items reassign the slot through the device layout model.
 */
using System.Collections.ObjectModel;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using Platform = TelnoRen.Model.Interfaces.Platform;

namespace TelnoRen.ViewModel;

public sealed class PlateLayoutPressurePadEntryVM
    : PlateLayoutEntryVM, IPlateLayoutDeviceEntryVM<PressurePadIdentifier>
{
    public PlateLayoutPressurePadEntryVM(
        PressurePadIdentifier identifier,
        Guid layoutDeviceId,
        RectWithUnits rect,
        IReadOnlyCollection<PressurePadIdentifier> pressurePadIdentifiers,
        IDeviceLayoutModel deviceLayoutModel,
        PlateSlotAssignment? slotAssignment = null,
        Guid? stationId = null)
        : base(Platform.Loc.Service.GetString("SensorPlate.Label.PressurePadName"), rect, [layoutDeviceId], slotAssignment: slotAssignment)
    {
        ArgumentNullException.ThrowIfNull(pressurePadIdentifiers);
        ArgumentNullException.ThrowIfNull(deviceLayoutModel);
        // Identifier is assigned before the menus are built because both compare each pad to it to
        // mark the current one.
        Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));

        // No filter against connected devices is applied, so the list is exactly
        // pressurePadIdentifiers in input order.
        DeviceMenuItems = BuildDeviceMenuItems(pressurePadIdentifiers, layoutDeviceId, deviceLayoutModel, slotAssignment, stationId);

        DelegatedMenuItem pressurePadMenu = new("Pressure Pads");
        // An empty identifier list gives a single placeholder child, which is given no command,
        // instead of an empty submenu.
        if (pressurePadIdentifiers.Count == 0)
        {
            pressurePadMenu.Children.Add(new DelegatedMenuItem("No pressure pads connected"));
        }
        else
        {
            // A pad is checked and selected only when a slot assignment exists and the pad equals
            // Identifier.
            foreach (PressurePadIdentifier ppId in pressurePadIdentifiers)
            {
                pressurePadMenu.Children.Add(new DelegatedMenuItem(DeviceDisplayNameFormatter.GetFullName(ppId))
                {
                    Command = CreateAssignDeviceCommand(() => deviceLayoutModel.SetLayoutIdDevice(layoutDeviceId, ppId, stationId)),
                    IsSelected = slotAssignment != null && Identifier?.Equals(ppId) == true,
                    IsChecked = slotAssignment != null && Identifier?.Equals(ppId) == true
                });
            }
        }
        ObservableCollection<IDelegatedMenuItem> items =
        [
            new DelegatedMenuItem("Select layout device"),
            pressurePadMenu
        ];
        // The wrapped collection is local, so the menu's top-level contents are fixed after
        // construction.
        ContextMenuItems = new ReadOnlyObservableCollection<IDelegatedMenuItem>(items);
    }

    public override ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; }
    public override IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; }
    public PressurePadIdentifier Identifier { get; }

    public override string IdentifierText => $"PressurePad: {Identifier}";

    private List<DeviceMenuItemVM> BuildDeviceMenuItems(
        IReadOnlyCollection<PressurePadIdentifier> pressurePadIdentifiers,
        Guid layoutDeviceId,
        IDeviceLayoutModel deviceLayoutModel,
        PlateSlotAssignment? slotAssignment,
        Guid? stationId)
    {
        List<DeviceMenuItemVM> items = new(pressurePadIdentifiers.Count);
        // Each entry is tagged DeviceKind.PressurePad and carries the pad's string id and a
        // command that assigns it to layoutDeviceId within stationId.
        foreach (PressurePadIdentifier ppId in pressurePadIdentifiers)
        {
            bool isSelected = slotAssignment != null && Identifier?.Equals(ppId) == true;
            var command = CreateAssignDeviceCommand(() => deviceLayoutModel.SetLayoutIdDevice(layoutDeviceId, ppId, stationId));
            items.Add(new DeviceMenuItemVM(DeviceDisplayNameFormatter.GetFullName(ppId), ppId.ToStringId(), DeviceKind.PressurePad, isSelected, command));
        }
        return items;
    }
}
