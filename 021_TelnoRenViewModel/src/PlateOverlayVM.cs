using System.Collections.ObjectModel;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using ReactiveUI;

namespace TelnoRen.ViewModel;

/// <summary>
/// Represents a plate overlay on the station layout surface. Does not respond to device menu
/// assignment and does not interact with the device layout model.
/// </summary>
public sealed class PlateOverlayVM : ReactiveObject, IPlateOverlayEntryVM
{
    /// <summary>
    /// Both menus start empty and are never filled, so the overlay offers nothing to assign.
    /// </summary>
    public PlateOverlayVM(RectWithUnits bounds, int zIndex = 0)
    {
        Bounds = bounds;
        ZIndex = zIndex;
        ContextMenuItems = new ReadOnlyObservableCollection<IDelegatedMenuItem>(new ObservableCollection<IDelegatedMenuItem>());
        DeviceMenuItems = [];
    }

    public RectWithUnits Bounds { get; }
    public string Label => TelnoRen.Model.Interfaces.Platform.Loc.Service.GetString("SensorPlate.Label.PlateOverlay");
    public string IdentifierText => string.Empty;
    public bool IsHighlighted { get; set; }
    public Guid[] LayoutDeviceIds => [];
    public PlateSlotAssignment? SlotAssignment { get; set; }
    public int ZIndex { get; }
    public ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; }
    public IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; }
    /// <summary>
    /// Always true, because an overlay has no device whose connection could be missing.
    /// </summary>
    public bool IsAssignedDeviceConnected => true;
}
