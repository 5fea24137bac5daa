/*
 * Presents a center-of-pressure-per-foot element on a plate layout. The data and bounds are built
 * once in the constructor, and the other layout members have fixed values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JetBrains.Annotations;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DataBoxes;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design
{
    /// <summary>
    /// Implements both the dots interface and the plate-layout entry interface, so one instance
    /// serves as the data source and as the layout slot.
    /// </summary>
    public sealed class CenterOfPressureDotsDesignVM : ReactiveObject, ICenterOfPressureDotsVM, IPlateLayoutEntryVM
    {
        /// <summary>
        /// Getter-only and set once in the constructor.
        /// </summary>
        public ICopPerFootData Data { get; }
        public bool ShowCopPerFoot { get; } = true;

        /// <inheritdoc />
        public double Rotation { get; set; }

        /// <inheritdoc />
        public string Label { get; } = "CopPerFoot";

        /// <inheritdoc />
        public string IdentifierText { get; } = "identifier";

        /// <inheritdoc />
        public Guid[] LayoutDeviceIds { get; } = Array.Empty<Guid>();

        /// <inheritdoc />
        public ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; } = new(new ObservableCollection<IDelegatedMenuItem>());

        /// <inheritdoc />
        public IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; } = Array.Empty<DeviceMenuItemVM>();

        /// <inheritdoc />
        public RectWithUnits Bounds { get; }

        /// <inheritdoc />
        public bool IsHighlighted { get; set; }

        /// <inheritdoc />
        public int ZIndex { get; set; }

        /// <inheritdoc />
        [PublicAPI]
        public PlateSlotAssignment SlotAssignment { get; set; }

        /// <inheritdoc />
        public bool IsAssignedDeviceConnected => true;

        public CenterOfPressureDotsDesignVM()
        {
            Data = new Design.DataBoxes.CopPerFootDesignData();
            // The rectangle starts at the zero origin, takes its size from the sensor plate
            // version's BackForcePlateSize, and passes the default value for the third argument.
            Bounds = new RectWithUnits(MelraLin.MotionCatalyst.DomainModel.Types.Length2d.Zero, new MelraLin.Collect.Core.SensorPlate.Versions.SensorPlateVersion15_BaseballWithPressure().BackForcePlateSize.Size, default);
        }
    }
}
