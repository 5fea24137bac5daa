using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using JetBrains.Annotations;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Design;

/// <summary>
/// Design view model for a plate layout entry.
/// </summary>
/// <seealso cref="IPlateLayoutEntryVM" />
[UsedImplicitly]
public sealed class PlateLayoutEntryDesignVM : IPlateLayoutEntryVM
{
    /// <summary>
    /// Constructs a new instance of the PlateLayoutEntryDesignVM class.
    /// </summary>
    public PlateLayoutEntryDesignVM() : this
    (
        new RectWithUnits
        (
            Length2d.FromCentimeters(50.0, 25.0),
            Length2d.FromCentimeters(-50.0, 25.0),
            Length2d.FromCentimeters(-50.0, -25.0),
            Length2d.FromCentimeters(50.0, -25.0)
        ),
        "back plate"
    )
    {
    }

    /// <summary>
    /// Constructs a new instance of the PlateLayoutEntryDesignVM class with the given bounds and identifier.
    /// </summary>
    public PlateLayoutEntryDesignVM(RectWithUnits bounds, string identifier)
    {
        // Stored as given, with no validation. Bounds and the identifier cannot change after
        // construction.
        Bounds = bounds;
        IdentifierText = identifier;
    }

    /// <inheritdoc />
    public RectWithUnits Bounds { get; }

    /// <inheritdoc />
    public IPressurePadDevice? PressurePad { get; set; }

    /// <inheritdoc />
    public IForcePlateDevice? ForcePlateDevice { get; set; }

    /// <inheritdoc />
    public string IdentifierText { get; }

    /// <inheritdoc />
    public bool IsHighlighted { get; set; }

    /// <inheritdoc />
    public int ZIndex { get; set; }

    /// <inheritdoc />
    public PlateSlotAssignment SlotAssignment { get; set; }

    /// <inheritdoc />
    public ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; } = new(new ObservableCollection<IDelegatedMenuItem>());
    /// <summary>
    /// Fixed placeholder label that does not depend on the identifier passed in.
    /// </summary>
    public string Label { get; } = "plate";
    /// <summary>
    /// Empty arrays rather than null, so bindings and enumerations see zero items.
    /// </summary>
    public Guid[] LayoutDeviceIds { get; } = Array.Empty<Guid>();
    public IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; } = Array.Empty<DeviceMenuItemVM>();
    /// <summary>
    /// Always reports connected, so the designer shows the connected-device styling.
    /// </summary>
    public bool IsAssignedDeviceConnected => true;
}
