using MotionCatalyst.Settings.Program;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

/// <summary>
/// Serves as a base class for data boxes that display center of pressure (CoP) data per foot, providing layout and
/// device assignment properties for UI composition.
/// </summary>
/// <remarks>Intended for use in scenarios where multiple center of pressure dots or similar overlays are
/// visualized on a pressure plate layout. Subclasses may extend this class to provide device-specific behaviors or
/// additional context menu actions.</remarks>
public abstract class CenterOfPressureDotsBaseVM : ReactiveObject, ICenterOfPressureDotsVM, IEnableLogger, IPlateLayoutEntryVM
{
    private readonly GuiSettings _guiSettings;

    /// <summary>
    /// zIndex defaults to 0 here; subclasses that take their own z-order have to set ZIndex after
    /// calling this constructor, as the live view model does.
    /// </summary>
    protected CenterOfPressureDotsBaseVM(GuiSettings guiSettings, int zIndex = 0)
    {
        _guiSettings = guiSettings ?? throw new ArgumentNullException(nameof(guiSettings));
        ZIndex = zIndex;
    }

    /// <summary>
    /// Gets a read-only collection of delegated menu items available for context display in the user interface.
    /// </summary>
    public ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; } = new(new ObservableCollection<IDelegatedMenuItem>());

    /// <summary>
    /// Gets a read-only list of device menu items available for selection, typically used to populate a settings or
    /// configuration menu. The list may be empty if no devices are available.
    /// </summary>
    public IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; } = [];

    /// <summary>
    /// Gets the identifier text associated with this instance.
    /// </summary>
    public string IdentifierText { get; } = string.Empty;

    /// <summary>
    /// Always true: this layout entry has no assigned device whose connection could be checked.
    /// </summary>
    public bool IsAssignedDeviceConnected => true;

    /// <summary>
    /// Gets or sets a value indicating whether the current item is highlighted.
    /// </summary>
    public bool IsHighlighted { get; set; } = false;

    /// <summary>
    /// Gets a value indicating whether the CoP per foot data is currently displayed.
    /// </summary>
    public bool ShowCopPerFoot
    {
        // There is no backing field; the value lives in GuiSettings and can change without a
        // change notification from this object.
        get => _guiSettings.WeightShiftDataBox.ShowCopPerFoot;
        private set
        {
            // The settings object is written before the notification is raised, so listeners
            // reading ShowCopPerFoot in the handler see the new value.
            _guiSettings.WeightShiftDataBox.ShowCopPerFoot = value;
            this.RaisePropertyChanged(nameof(ShowCopPerFoot));
        }
    }

    /// <summary>
    /// Gets the display label associated with this data item.
    /// </summary>
    public string Label { get; } = "Cop per foot";

    /// <summary>
    /// Gets or sets an array of device identifiers that are assigned to this layout.
    /// </summary>
    public Guid[] LayoutDeviceIds { get; } = [];

    /// <summary>
    /// Gets or sets the slot assignment information for the associated device.
    /// </summary>
    public PlateSlotAssignment SlotAssignment { get; set; } = null!;

    /// <summary>
    /// Gets or sets the z-order index of the element within its parent container.
    /// </summary>
    /// <remarks>A higher index value positions the element above others with lower index values.
    /// Elements with the same index are rendered in the order they appear in the container.</remarks>
    public int ZIndex { get; init; }

    /// <summary>
    /// Supplied by subclasses so the plate layout can size and place the dots.
    /// </summary>
    public abstract RectWithUnits Bounds { get; }

    /// <summary>
    /// The per-foot CoP sample to render; subclasses decide where it comes from and when it
    /// updates.
    /// </summary>
    public abstract ICopPerFootData Data { get; }
}
