/*
 * Merges a pressure-pad entry and a force-plate entry that cover the same area into a single
 * layout entry. The constructor checks that both bounds agree within a fixed tolerance and that
 * each source has exactly one layout device id. It then optionally narrows the available
 * identifiers to connected devices. From those same filtered lists it builds two parallel outputs:
 * flat device menu items and a context-menu tree. Every assignment command writes through the
 * device layout model using the layout id of the source entry that matches its device kind.
 * Connection state is taken from the force-plate entry alone.
 */
using System.Collections.ObjectModel;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using UnitsNet;

namespace TelnoRen.ViewModel;

public sealed class PlateLayoutMultiEntryVM : PlateLayoutEntryVM
{
    private readonly PlateLayoutForcePlateEntryVM _force;

    /// <summary>
    /// The base receives the pressure entry's bounds, z-index 0 and the layout ids ordered pressure
    /// first, then force.
    /// </summary>
    public PlateLayoutMultiEntryVM(
        string label,
        PlateLayoutPressurePadEntryVM pressure,
        PlateLayoutForcePlateEntryVM force,
        IReadOnlyCollection<PressurePadIdentifier> pressurePadIdentifiers,
        IReadOnlyCollection<ForcePlateIdentifier> forcePlateIdentifiers,
        IDeviceLayoutModel deviceLayoutModel,
        PlateSlotAssignment? slotAssignment = null,
        Guid? stationId = null,
        IReadOnlySet<string>? connectedDeviceIds = null)
        : base(label, pressure.Bounds, [pressure.LayoutDeviceIds[0], force.LayoutDeviceIds[0]], 0, slotAssignment)
    {
        // Kept only so that the connection state can be forwarded from the force-plate entry.
        _force = force;

        ArgumentNullException.ThrowIfNull(pressurePadIdentifiers);
        ArgumentNullException.ThrowIfNull(forcePlateIdentifiers);
        ArgumentNullException.ThrowIfNull(deviceLayoutModel);

        // The entries are merged only if they occupy the same place within the shared tolerance;
        // otherwise both bounds are attached to the exception for diagnosis.
        if (!pressure.Bounds.AlmostEquals(force.Bounds, BoundsMatchTolerance))
        {
            throw new InvalidOperationException("Cannot merge entries with different bounds")
                .AddData(pressure.Bounds)
                .AddData(force.Bounds);
        }

        // The merged entry starts highlighted if either source was.
        IsHighlighted = pressure.IsHighlighted || force.IsHighlighted;

        if (pressure.LayoutDeviceIds.Length != 1 || force.LayoutDeviceIds.Length != 1)
        {
            throw new InvalidOperationException("Expecting one LayoutDeviceIds");
        }

        // Two lines, force plate first; a null identifier interpolates as an empty string.
        IdentifierText = string.Join(
            Environment.NewLine,
            [
                $"ForcePlate: {force.Identifier}",
                $"PressurePad: {pressure.Identifier}"
            ]
        );

        // A null set means no filtering. Otherwise only identifiers whose string id is in the set
        // are kept, for example plates A and B with connected set {"A"} leaves only A. ToList
        // materialises the result so its Count can be read.
        var filteredForcePlates = connectedDeviceIds is null
            ? forcePlateIdentifiers
            : forcePlateIdentifiers.Where(fp => connectedDeviceIds.Contains(fp.ToStringId())).ToList();
        var filteredPressurePads = connectedDeviceIds is null
            ? pressurePadIdentifiers
            : pressurePadIdentifiers.Where(pp => connectedDeviceIds.Contains(pp.ToStringId())).ToList();

        // Each list's commands target the layout id of its own source entry, so picking a force
        // plate never reassigns the pressure slot.
        ForcePlateMenuItems = BuildForcePlateMenuItems(filteredForcePlates, force, deviceLayoutModel, stationId);
        PressurePadMenuItems = BuildPressurePadMenuItems(filteredPressurePads, pressure, deviceLayoutModel, stationId);

        // Force plates come first, then pressure pads, in filtered order.
        DeviceMenuItems = ForcePlateMenuItems.Concat(PressurePadMenuItems).ToArray();

        var forcePlatesSubmenu = new DelegatedMenuItem("Force Plates");
        // An empty list yields a single placeholder child that has no command.
        if (filteredForcePlates.Count == 0)
        {
            forcePlatesSubmenu.Children.Add(new DelegatedMenuItem("No force plates connected"));
        }
        else
        {
            // A child is both selected and checked only when the force entry has a slot assignment
            // and its identifier equals this plate.
            foreach (var fpId in filteredForcePlates)
            {
                forcePlatesSubmenu.Children.Add(new DelegatedMenuItem(DeviceDisplayNameFormatter.GetFullName(fpId))
                {
                    Command = CreateAssignDeviceCommand(() => deviceLayoutModel.SetLayoutIdDevice(force.LayoutDeviceIds[0], fpId, stationId)),
                    IsSelected = force.SlotAssignment is not null && force.Identifier?.Equals(fpId) == true,
                    IsChecked = force.SlotAssignment is not null && force.Identifier?.Equals(fpId) == true
                });
            }
        }

        var pressurePadsSubmenu = new DelegatedMenuItem("Pressure Pads");
        // No else is needed here: the loop below adds nothing when the list is empty, so only the
        // placeholder remains.
        if (filteredPressurePads.Count == 0)
        {
            pressurePadsSubmenu.Children.Add(new DelegatedMenuItem("No pressure pads connected"));
        }

        foreach (var ppId in filteredPressurePads)
        {
            pressurePadsSubmenu.Children.Add(new DelegatedMenuItem(DeviceDisplayNameFormatter.GetFullName(ppId))
            {
                Command = CreateAssignDeviceCommand(() => deviceLayoutModel.SetLayoutIdDevice(pressure.LayoutDeviceIds[0], ppId, stationId)),
                IsSelected = pressure.SlotAssignment is not null && pressure.Identifier?.Equals(ppId) == true,
                IsChecked = pressure.SlotAssignment is not null && pressure.Identifier?.Equals(ppId) == true
            });
        }

        // The first item is a heading with no command, followed by the two device submenus.
        var items = new ObservableCollection<IDelegatedMenuItem>
        {
            new DelegatedMenuItem("Select layout devices"),
            forcePlatesSubmenu,
            pressurePadsSubmenu,
        };
        ContextMenuItems = new ReadOnlyObservableCollection<IDelegatedMenuItem>(items);
    }

    public override ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; }

    public override IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; }

    public IReadOnlyList<DeviceMenuItemVM> ForcePlateMenuItems { get; }

    public IReadOnlyList<DeviceMenuItemVM> PressurePadMenuItems { get; }

    public override string IdentifierText { get; }

    /// <summary>
    /// Only the force plate's connection state counts; the pressure pad's is not consulted.
    /// </summary>
    public override bool IsAssignedDeviceConnected => _force.IsAssignedDeviceConnected;

    /// <summary>
    /// A public static field shared by every instance, so changing it alters the bounds check for
    /// all merges made afterwards.
    /// </summary>
    public static RectWithUnits BoundsMatchTolerance = new(
        new Length2d(Length.FromCentimeters(5), Length.FromCentimeters(5)),
        new Length2d(Length.FromCentimeters(10), Length.FromCentimeters(10))
    );

    /// <summary>
    /// Builds one item per identifier, preserving input order and pre-sizing the list to the
    /// identifier count.
    /// </summary>
    private static List<DeviceMenuItemVM> BuildForcePlateMenuItems(
        IReadOnlyCollection<ForcePlateIdentifier> forcePlateIdentifiers,
        PlateLayoutForcePlateEntryVM force,
        IDeviceLayoutModel deviceLayoutModel,
        Guid? stationId)
    {
        List<DeviceMenuItemVM> items = new(forcePlateIdentifiers.Count);
        foreach (var fpId in forcePlateIdentifiers)
        {
            // Selected only when a slot is assigned and the entry's current identifier equals this
            // one; a null identifier gives false.
            var isSelected = force.SlotAssignment is not null
                             && force.Identifier?.Equals(fpId) == true;
            var command = CreateAssignDeviceCommand(
                () => deviceLayoutModel.SetLayoutIdDevice(force.LayoutDeviceIds[0], fpId, stationId)
            );
            items.Add(new DeviceMenuItemVM(
                DeviceDisplayNameFormatter.GetFullName(fpId),
                fpId.ToStringId(),
                DeviceKind.ForcePlate,
                isSelected,
                command
            ));
        }

        return items;
    }

    private static List<DeviceMenuItemVM> BuildPressurePadMenuItems(
        IReadOnlyCollection<PressurePadIdentifier> pressurePadIdentifiers,
        PlateLayoutPressurePadEntryVM pressure,
        IDeviceLayoutModel deviceLayoutModel,
        Guid? stationId)
    {
        // Mirrors the force-plate builder but binds to the pressure entry's layout id and tags
        // each item as a pressure pad.
        List<DeviceMenuItemVM> items = new(pressurePadIdentifiers.Count);
        foreach (var ppId in pressurePadIdentifiers)
        {
            var isSelected = pressure.SlotAssignment is not null
                             && pressure.Identifier?.Equals(ppId) == true;
            var command = CreateAssignDeviceCommand(
                () => deviceLayoutModel.SetLayoutIdDevice(pressure.LayoutDeviceIds[0], ppId, stationId)
            );
            items.Add(new DeviceMenuItemVM(
                DeviceDisplayNameFormatter.GetFullName(ppId),
                ppId.ToStringId(),
                DeviceKind.PressurePad,
                isSelected,
                command
            ));
        }

        return items;
    }
}
