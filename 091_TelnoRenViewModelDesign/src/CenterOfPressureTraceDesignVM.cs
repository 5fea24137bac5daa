/*
 * Builds a center-of-pressure trace for a plate layout from a comma-separated text resource
 * embedded in the executing assembly. The constructor parses each line into a timed 2D position in
 * meters. It wraps all the samples in a single path with a fixed 0.98 by 0.5 m extent and a label
 * chosen from the trace type. Bounds uses the same plate size as the dots element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Types.Extensions;
using JetBrains.Annotations;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using UnitsNet;

namespace TelnoRen.ViewModel.Design
{
    public sealed class CenterOfPressureTraceDesignVM : ReactiveObject, ICenterOfPressureTraceVM, IPlateLayoutEntryVM
    {
        /// <summary>
        /// A fixed culture, so the coordinates parse with a '.' decimal separator whatever the
        /// machine culture is. Only the double parsing uses it.
        /// </summary>
        private static readonly CultureInfo TestDataCulture = CultureInfo.CreateSpecificCulture("en-us");

        /// <summary>
        /// Set in the constructor. TraceLabel falls back to the trace type plus " Path" only if
        /// Data is null.
        /// </summary>
        public CenterOfPressureTraceVisualData Data { get; set; }

        /// <inheritdoc />
        public TimeSpan MaxTrailDuration { get; set; } = TimeSpan.FromMilliseconds(1000);

        /// <inheritdoc />
        public TimeSpan PlaybackPosition { get; set; } = TimeSpan.FromMilliseconds(3000);

        /// <inheritdoc />
        public double Rotation { get; set; }

        /// <inheritdoc />
        public string Label { get; } = "CenterOfPressureTrace";

        /// <inheritdoc />
        public string IdentifierText { get; } = "identifier";

        /// <inheritdoc />
        public Guid[] LayoutDeviceIds { get; } = Array.Empty<Guid>();

        /// <inheritdoc />
        public ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; } = new(new ObservableCollection<IDelegatedMenuItem>());

        /// <inheritdoc />
        public IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; } = Array.Empty<DeviceMenuItemVM>();

        /// <inheritdoc />
        public CopTraceTypeEnum TraceType { get; }

        /// <inheritdoc />
        public string TraceLabel => Data?.TraceLabel ?? TraceType + " Path";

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

        public CenterOfPressureTraceDesignVM(CopTraceTypeEnum traceType)
        {
            // Must be assigned before anything reads TraceLabel, because that property falls back
            // to TraceType.
            TraceType = traceType;
            // Splits on '\n' and then on ','. Fields 0 and 1 are X and Y in meters, and field 2
            // goes to TimeSpan.Parse. For example, "0.1,0.2,00:00:01" gives a sample at 1 s at
            // (0.1 m, 0.2 m). A line with fewer than three fields throws IndexOutOfRangeException.
            // ToArray forces every line to be parsed here, so bad data fails in the constructor.
            var samples = EmbeddedResourceUtils.GetResourceFileString(Assembly.GetExecutingAssembly(), "Data.CogData.txt").Split('\n').Select(a => a.Split(','))
                .Select(a => new TimeSample<Length2d>(TimeSpan.Parse(a[2]), new Length2d(Length.FromMeters(double.Parse(a[0], TestDataCulture)), Length.FromMeters(double.Parse(a[1], TestDataCulture)))))
                .ToArray();
            // Listed trace types get fixed labels, and any other value falls back to its enum
            // name, as in "{value} Path".
            var traceLabel = traceType switch
            {
                CopTraceTypeEnum.LeftFoot => "Left Foot Path",
                CopTraceTypeEnum.RightFoot => "Right Foot Path",
                CopTraceTypeEnum.Center => "Center Path",
                _ => $"{traceType} Path"
            };

            // All samples go into one CopPath with index 0. The extent is 0.98 by 0.5 m from the
            // origin, and no pre-caching is used.
            Data = new CenterOfPressureTraceVisualData([new CopPath(0, samples)], new RectWithUnits(Length2d.Zero, Length2d.FromMeters(0.98d, 0.5d), default), PreCacheMode.None, traceLabel);
            // Uses the same plate size as CenterOfPressureDotsDesignVM, so the two elements line
            // up when placed together.
            Bounds = new RectWithUnits(Length2d.Zero, new SensorPlateVersion15_BaseballWithPressure().BackForcePlateSize.Size, default);
        }
    }
}
