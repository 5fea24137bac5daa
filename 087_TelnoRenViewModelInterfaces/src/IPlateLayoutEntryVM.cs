using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// Plate layout entry VM
    /// </summary>
    public interface IPlateLayoutEntryVM
    {
        /// <summary>
        /// Layout rect with units
        /// </summary>
        public RectWithUnits Bounds { get; }

        /// <summary>
        /// Label to show
        /// </summary>
        string Label { get; }

        /// <summary>
        /// Identifier such as serial number or name
        /// </summary>
        string IdentifierText { get; }

        /// <summary>
        /// Is highlighted?
        /// </summary>
        bool IsHighlighted { get; set; }

        /// <summary>
        /// Layout device IDs
        /// </summary>
        Guid[] LayoutDeviceIds { get; }

        /// <summary>
        /// The z-index
        /// </summary>
        public int ZIndex { get; }

        /// <summary>
        /// Menu items for this layout entry. The collection is read-only, so the view can bind to
        /// it but cannot change it.
        /// </summary>
        ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; }
        /// <summary>
        /// One menu item per device that can be chosen for this entry.
        /// </summary>
        IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; }
        /// <summary>
        /// Which device, if any, fills this plate slot. When SlotAssignment.IsNone is true,
        /// IsAssignedDeviceConnected is false, as the comment on that property states.
        /// </summary>
        public PlateSlotAssignment SlotAssignment { get; set; }

        /// <summary>
        /// Do we have a device assigned?
        /// If this layout entry VM doesn't have a device assigned to it
        /// (SlotAssignment.IsNone) then this property will always be false.
        /// </summary>
        public bool IsAssignedDeviceConnected { get; }
    }
}
