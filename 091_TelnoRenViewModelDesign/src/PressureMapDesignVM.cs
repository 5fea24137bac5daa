/*
 * Builds a design-time pressure map from a constant frame string, so the map view can show one
 * sample without a device. The constructor parses PressureFrame into per-cell values and
 * rectangles, shapes both with the arguments 32 and 64, and wraps them in one frame stamped at a
 * playback position of three seconds. The frame sits inside bounds sized from the caller's
 * centre-of-pressure trace. The same object also acts as a plate-layout entry that has no devices
 * and an empty context menu.
 */
namespace TelnoRen.ViewModel.Design;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;

using ReactiveUI;

using TelnoRen.Utilities.Geometry;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

using UnitsNet;

public sealed class PressureMapDesignVM : ReactiveObject, IPressureMapVM, IPlateLayoutEntryVM
{
    /// <summary>
    /// Cells are separated by '*'. Each cell has three '-' separated parts: two "x,y" corner points
    /// and an integer value. Because '-' is the separator, no coordinate can be negative, and
    /// decimals must use '.' to match ParseLength2d.
    /// </summary>
    private const string PressureFrame = "0.68621875,0.36675-0.7008125,0.38134375-708*0.7008125,0.36675-0.71540625,0.38134375-1670*0.71540625,0.36675-0.73,0.38134375-1560*0.68621875,0.35215625-0.7008125,0.36675-1612*0.7008125,0.35215625-0.71540625,0.36675-1834*0.71540625,0.35215625-0.73,0.36675-1432*0.671625,0.3375625-0.68621875,0.35215625-1354*0.68621875,0.3375625-0.7008125,0.35215625-1890*0.7008125,0.3375625-0.71540625,0.35215625-2126*0.71540625,0.3375625-0.73,0.35215625-1448*0.671625,0.32296875-0.68621875,0.3375625-1580*0.68621875,0.32296875-0.7008125,0.3375625-1958*0.7008125,0.32296875-0.71540625,0.3375625-2002*0.71540625,0.32296875-0.73,0.3375625-840*0.671625,0.308375-0.68621875,0.32296875-1178*0.68621875,0.308375-0.7008125,0.32296875-1618*0.7008125,0.308375-0.71540625,0.32296875-1084*0.68621875,0.29378125-0.7008125,0.308375-1262*0.7008125,0.29378125-0.71540625,0.308375-1070*0.7008125,0.2791875-0.71540625,0.29378125-722*0.17703125,0.20621875-0.191625,0.2208125-728*0.20621875,0.20621875-0.2208125,0.2208125-866*0.17703125,0.191625-0.191625,0.20621875-1342*0.191625,0.191625-0.20621875,0.20621875-1994*0.20621875,0.191625-0.2208125,0.20621875-1538*0.17703125,0.17703125-0.191625,0.191625-998*0.191625,0.17703125-0.20621875,0.191625-2166*0.20621875,0.17703125-0.2208125,0.191625-2076*0.2208125,0.17703125-0.23540625,0.191625-1020*0.23540625,0.17703125-0.25,0.191625-926*0.191625,0.1624375-0.20621875,0.17703125-2042*0.20621875,0.1624375-0.2208125,0.17703125-2012*0.2208125,0.1624375-0.23540625,0.17703125-1482*0.23540625,0.1624375-0.25,0.17703125-1124*0.191625,0.14784375-0.20621875,0.1624375-680*0.20621875,0.14784375-0.2208125,0.1624375-2050*0.2208125,0.14784375-0.23540625,0.1624375-1932*0.23540625,0.14784375-0.25,0.1624375-1024*0.20621875,0.13325-0.2208125,0.14784375-698*0.2208125,0.13325-0.23540625,0.14784375-1544*0.23540625,0.13325-0.25,0.14784375-1226*0.25,0.13325-0.26459375,0.14784375-800*0.25,0.11865625-0.26459375,0.13325-664*0.26459375,0.11865625-0.2791875,0.13325-666*0.2791875,0.11865625-0.29378125,0.13325-1290*0.29378125,0.11865625-0.308375,0.13325-1884*0.23540625,0.1040625-0.25,0.11865625-1354*0.25,0.1040625-0.26459375,0.11865625-2000*0.26459375,0.1040625-0.2791875,0.11865625-1758*0.2791875,0.1040625-0.29378125,0.11865625-2056*0.29378125,0.1040625-0.308375,0.11865625-2052*0.308375,0.1040625-0.32296875,0.11865625-1676*0.23540625,0.08946875-0.25,0.1040625-1862*0.25,0.08946875-0.26459375,0.1040625-2274*0.26459375,0.08946875-0.2791875,0.1040625-2110*0.2791875,0.08946875-0.29378125,0.1040625-2432*0.29378125,0.08946875-0.308375,0.1040625-2122*0.308375,0.08946875-0.32296875,0.1040625-2168*0.32296875,0.08946875-0.3375625,0.1040625-1130*0.23540625,0.074875-0.25,0.08946875-830*0.25,0.074875-0.26459375,0.08946875-2038*0.26459375,0.074875-0.2791875,0.08946875-2160*0.2791875,0.074875-0.29378125,0.08946875-2200*0.29378125,0.074875-0.308375,0.08946875-1920*0.308375,0.074875-0.32296875,0.08946875-1992*0.32296875,0.074875-0.3375625,0.08946875-1246*0.23540625,0.06028125-0.25,0.074875-664*0.25,0.06028125-0.26459375,0.074875-1900*0.26459375,0.06028125-0.2791875,0.074875-2274*0.2791875,0.06028125-0.29378125,0.074875-2030*0.29378125,0.06028125-0.308375,0.074875-2248*0.308375,0.06028125-0.32296875,0.074875-1714*0.32296875,0.06028125-0.3375625,0.074875-918*0.26459375,0.0456875-0.2791875,0.06028125-1094*0.2791875,0.0456875-0.29378125,0.06028125-1482*0.29378125,0.0456875-0.308375,0.06028125-1234";

    public PressureMapDesignVM(CenterOfPressureTraceVisualData centerOfPressureTraceData)
    {
        // Takes the third part of each cell as its value; a cell written "1.5,2-3,4-100" yields
        // 100. int.Parse throws FormatException if that part is not an integer. The query is lazy
        // and splits the string again each time it is enumerated.
        IEnumerable<int> pressureData = PressureFrame.Split('*').Select(cell => cell.Split('-')).Select(d => int.Parse(d[2]));
        // Turns the first two parts into corner points. For the same cell, the rectangle is built
        // from (1.5, 2) and (3, 4).
        IEnumerable<SIRectangle> cells = PressureFrame.Split('*').Select(cell => cell.Split('-')).Select(
            d =>
            {
                Length2d p1 = ParseLength2d(d[0]);
                Length2d p2 = ParseLength2d(d[1]);

                return SIRectangle.FromPoints(ref p1, ref p2);
            });

        // Set before the sample is built, because both the PressureSample and the TimeSample below
        // are stamped with it.
        PlaybackPosition = TimeSpan.FromSeconds(3);

        // The first cell's dimensions stand for every cell in the sample, so all cells in the
        // string are meant to be the same size. Values and rectangles come from the same cell
        // order and are shaped with the same 32 and 64 arguments, so they line up cell for cell.
        // The 0 to 1000 range is passed as the min and max value.
        PressureDataVisualFrameData frameData = new(new PressureSample(pressureData.To2dArray(32, 64), cells.First().Dimensions, null, 1d, PlaybackPosition), cells.To2dArray(32, 64), new MinMaxValue<int>(0, 1000));
        // Bounds start at Length2d.Zero and take their size from the trace data, so the map
        // matches the centre-of-pressure trace it is paired with.
        Bounds = new RectWithUnits(Length2d.Zero, centerOfPressureTraceData.Dimensions, default);
        InterFrameData = new PressureDataVisualInterframeData(Bounds, Angle.Zero);
        // The host data holds a single time sample at the playback position and uses the same 0 to
        // 1000 range as the frame.
        PressureData = new PressureVisualHostData(false, true, new MinMaxValue<int>(0, 1000), new List<MelraLin.MotionCatalyst.DomainModel.Types.TimeSample<PressureDataVisualFrameData>> { new(PlaybackPosition, frameData) });
        SnapColorLevels = 50;
        UseColorSnapping = 0.0f;
        // Fixed display settings: rotation 180 degrees, colour snapping 0 with 50 levels, and
        // render gap width 0.
        Rotation = 180d;
        RenderGapWidth = 0d;
    }

    public string Label { get; } = "Pressure";

    public string IdentifierText { get; } = string.Empty;

    public RectWithUnits Bounds { get; }

    #region Device

    public Guid[] LayoutDeviceIds { get; } = Array.Empty<Guid>();

    public ReadOnlyObservableCollection<IDelegatedMenuItem> ContextMenuItems { get; } = new(new ObservableCollection<IDelegatedMenuItem>());
    public IReadOnlyList<DeviceMenuItemVM> DeviceMenuItems { get; } = Array.Empty<DeviceMenuItemVM>();

    #endregion

    #region Data

    public PressureVisualHostData PressureData { get; }

    public PressureDataVisualInterframeData InterFrameData { get; }

    public int SnapColorLevels { get; set; }

    public float UseColorSnapping { get; set; }

    public double RenderGapWidth { get; set; }

    public double Rotation { get; }

    public TimeSpan PlaybackPosition { get; }

    #endregion

    /// <summary>
    /// Splits "x,y" on the comma and parses both halves with the en-US culture, so '.' is read as
    /// the decimal point on any machine. Text without exactly two parts throws ArgumentException. A
    /// half that fails TryParse becomes 0 without any error, so "0.5,abc" gives (0.5, 0).
    /// </summary>
    private static Length2d ParseLength2d(string text)
    {
        CultureInfo culture = CultureInfo.CreateSpecificCulture("en-us");
        string[] values = text.Split(',');

        if (values.Length != 2)
        {
            throw new ArgumentException();
        }

        double.TryParse(values[0], NumberStyles.Float, culture, out double x);
        double.TryParse(values[1], NumberStyles.Float, culture, out double y);

        return new Length2d(x, y);
    }

    #region Plate Layout Data

    public bool IsHighlighted { get; set; }

    public int ZIndex { get; set; }

    public TelnoRen.Model.Interfaces.Station.PlateSlotAssignment? SlotAssignment { get; set; }

    /// <summary>
    /// Reports true whatever SlotAssignment holds.
    /// </summary>
    public bool IsAssignedDeviceConnected => true;

    #endregion
}
