/*
 * A reactive view-model for one rectangular slot on a plate layout, serving as a base whose
 * virtual members default to an empty context menu, no device menu items, empty identifier text
 * and a connected state of true, for subclasses to override. Highlight and slot assignment raise
 * change notifications so bound views update. Subclasses build their device-assignment commands
 * through the shared factory so that assignment failures are logged instead of propagating.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel;

public class PlateLayoutEntryVM : ReactiveObject, IPlateLayoutEntryVM
{
    private bool _isHighlighted;
    private PlateSlotAssignment? _slotAssignment;

    /// <summary>
    /// Default is a read-only wrapper over an empty collection, so a plain entry shows no context
    /// menu.
    /// </summary>
    public virtual ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; } = new(new ObservableCollection<IDelegatedMenuItem>());

    public virtual IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; } = Array.Empty<DeviceMenuItemVM>();

    public virtual string IdentifierText { get; } = string.Empty;

    public PlateLayoutEntryVM(string label, RectWithUnits bounds, Guid[] layoutDeviceIds, int zIndex = 0, PlateSlotAssignment? slotAssignment = null)
    {
        Label = label;
        Bounds = bounds;
        LayoutDeviceIds = layoutDeviceIds;
        ZIndex = zIndex;
        _slotAssignment = slotAssignment;
    }

    public RectWithUnits Bounds { get; }
    public string Label { get; }
    
    public bool IsHighlighted
    {
        get => _isHighlighted;
        set => this.RaiseAndSetIfChanged(ref _isHighlighted, value);
    }

    public Guid[] LayoutDeviceIds { get; }
    public virtual int ZIndex { get; }
    
    public PlateSlotAssignment? SlotAssignment
    {
        get => _slotAssignment;
        set => this.RaiseAndSetIfChanged(ref _slotAssignment, value);
    }

    /// <summary>
    /// Plain entries report connected; subclasses decide this from their own device state.
    /// </summary>
    public virtual bool IsAssignedDeviceConnected => true;

    /// <summary>
    /// Used by subclasses to turn an assignment callback into a menu command; the null check fails
    /// at construction rather than later when the command runs.
    /// </summary>
    protected static ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CreateAssignDeviceCommand(
        Action assign)
    {
        ArgumentNullException.ThrowIfNull(assign);

        return ReactiveCommand.Create(() =>
        {
            // Any exception from the assignment is logged and swallowed, so the command completes
            // normally and the menu stays usable after a failed assignment.
            try
            {
                assign();
            }
            catch (Exception ex)
            {
                Log.VM.Error(ex, "Could not assign the device to the layout position");
            }
        });
    }
}
