/*
 * Describes a plate outline on the layout surface with fixed bounds and stacking order, no layout
 * devices and empty menus, so it offers nothing to assign.
 */
using System.Collections.ObjectModel;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using ReactiveUI;

namespace TelnoRen.ViewModel;

/// <summary>
/// Represents a plate outline on the station layout surface.
/// </summary>
public sealed class PlateOutlineVM : ReactiveObject, IPlateOutlineEntryVM
{
    public PlateOutlineVM(RectWithUnits bounds, int zIndex = 0)
    {
        Bounds = bounds;
        ZIndex = zIndex;
        // This is an empty read-only wrapper that is never filled, so the outline has no context
        // menu items.
        ContextMenuItems = new ReadOnlyObservableCollection<IDelegatedMenuItem>(new ObservableCollection<IDelegatedMenuItem>());
        DeviceMenuItems = [];
    }

    public RectWithUnits Bounds { get; }
    public string Label => TelnoRen.Model.Interfaces.Platform.Loc.Service.GetString("SensorPlate.Label.PlateOutline");
    public string IdentifierText => string.Empty;
    /// <summary>
    /// IsHighlighted and SlotAssignment are plain auto-properties that raise no change
    /// notification, despite the ReactiveObject base.
    /// </summary>
    public bool IsHighlighted { get; set; }
    public Guid[] LayoutDeviceIds => [];
    public PlateSlotAssignment? SlotAssignment { get; set; }
    public int ZIndex { get; }
    public ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; }
    public IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; }
    /// <summary>
    /// Always true, since no device is assigned.
    /// </summary>
    public bool IsAssignedDeviceConnected => true;
}
