using System;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;

namespace TelnoRen.Collect.HardwareVersions
{
    #region Enumeration: ForcePlateDeviceType

    /// <summary>
    /// Determines the type of force plate device attached.
    /// </summary>
    public enum ForcePlateDeviceType
    {
        /// <summary>
        /// No force plate device.
        /// </summary>
        [StringValue("None")]
        None = 0,

        /// <summary>
        /// The test device
        /// </summary>
        [StringValue("Test device"), Obsolete]
        TestDevice = 1,

        /// <summary>
        /// The HBM Spider8 type force plate device.
        /// </summary>
        [StringValue("HBM Spider8"), Obsolete]
        Spider8 = 2,

        /// <summary>
        /// National Instruments NI9237.  NOTE: If this value changes, we need to make sure that the registry setting that is maintained for
        /// this is reset.
        /// </summary>
        [StringValue("National Instruments NI9237")]
        NI9237=3,

        [StringValue("Torbetro")]
        Torbetro = 4,

        [StringValue("AxioForce")]
        AxioForce = 5,

        /// <summary>
        /// Takes the number 1004 to match the motion plate test version number; None, TestDevice,
        /// Spider8 and NI9237 keep explicit values so stored settings still map to the same device.
        /// </summary>
        [StringValue("Take driven FP device - Motion Plate 4")]
        TestDeviceMp4 = 1004,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        TypeAxioForceDevice = AxioForce,
        AxioForceLaunchPad = AxioForce,
        Default = 1005,
        V1Software30 = 1006,
        V1Sten642 = 1007,
        ForcePlate_4 = 1008,
        FurthaUsb10KgForcePlate = 1009,
        QinetiQGolfPlate = 1010,
        TypeSystemForcePlates = 1011,
        MotionPlate = 1012,
        // A virtual Torbetro amp of the simulated hardware system (077 Collect/ForcePlateIdentifierTorbetroVirtual).
        [StringValue("Virtual Torbetro")]
        TorbetroVirtual = 1013,

        /// <summary>
        /// An AMTI plate; force data of legacy (V11 and older) XML takes is tagged with it
        /// (077 Persistence/Export/TakeImporterV11OrLess). Next real-device number after AxioForce.
        /// </summary>
        [StringValue("AMTI")]
        AMTI = 6,
    }

    #endregion

    #region Enumeration: PressurePadDeviceType

    /// <summary>
    /// The type of pressure pad device attached.
    /// </summary>
    public enum PressurePadDeviceType
    {
        /// <summary>
        /// Tekscan Tactilus pressure pad device
        /// </summary>
        [StringValue("Tactilus")]
        Tactilus,

        /// <summary>
        /// Ultimate Athlete BrisaVo pressure mat device
        /// </summary>
        [StringValue("BrisaVo")]
        BrisaVo,

        /// <summary>
        /// Tactilus, BrisaVo and Zebris take the implicit values 0, 1 and 2, so inserting or
        /// reordering entries above here changes their numbers.
        /// </summary>
        [StringValue("Zebris")]
        Zebris,

        [StringValue("T7")]
        T7,

        /// <summary>
        /// Motion analysis board; the sensor plate filters drop it as a pad that cannot be detected.
        /// </summary>
        [StringValue("Motion Analysis Board")]
        MotionAnalysisBoard,

        /// <summary>
        /// 1004 and 1005 match the motion plate test version numbers.
        /// </summary>
        [StringValue("Take driven PP device - Motion Plate 4")]
        TestDeviceMp4 = 1004,

        [StringValue("Take driven PP device - Motion Plate 5")]
        TestDeviceMp5 = 1005,

        /// <summary>
        /// A value far above the real and test devices, used for a device type that has not been
        /// set.
        /// </summary>
        Undefined = 9999,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        BodiTrak2 = 10000,
        DomeHeadStart = 10001,
        PressureManDevice_1 = 10002,
        Rs232PressurePad = 10003,
        Tekscan = 10004,
        // 077 Collect/PressurePadStreamerTakeDriven: a take that records no pressure pad version.
        Unknown = Undefined,
        // 071 Dialogs/SensorPlateConfiguration/PressurePadCalibrationVM: the balance plates' pads
        // (064 PressurePadVersion*_SensorEdge_BalancePlate* measure as BrisaVo) (alias).
        Balance = BrisaVo,
    }

    #endregion


    /// <summary>
    /// Tells consumers of IPressurePadLayout whether the cells come from one pad or from two pads
    /// placed side by side.
    /// </summary>
    public enum InternalPadLayoutType
    {
        SinglePad,
        DualSideBySidePads
    }


    public interface IPressurePadLayout
    {
        SIDistance2D Size { get; }
        SIRectangle SensitiveBounds { get; }
        SIDistance2D CellSpacing { get; }
        int Rows { get; }
        int Columns { get; }
        InternalPadLayoutType LayoutType { get; }
        SIRectangle[,] CalculateCellBounds(bool includeInsensitiveMargin);
        int InternalPadRows { get; }
        int InternalPadColumns { get; }
        SIDistance2D InternalPadSize { get; }
    }

    /// <summary>
    /// Treats two identical pads as one grid with the same row count and twice the columns; left
    /// pad columns come first, then right pad columns.
    /// </summary>
    public class DualPressurePadLayout: IPressurePadLayout
    {
        public DualPressurePadLayout(int internalPadRows, int internalPadColumns, SIDistance2D internalPadDimensions, SIDistance leftRightPadGap,
                                     SIMargins leftPadSensitiveAreaMargins, SIMargins rightPadSensitiveAreaMargins)
        {
            InternalPadRows = internalPadRows;
            InternalPadColumns = internalPadColumns;

            InternalPadSize = internalPadDimensions;

            // bounds of each internal pad, and each internal sensitive area, in this multi-pad layout:
            //   +-------------------------+-------------------------+
            //   | size of pad 0           |                         |
            //   |  +------------------+   |  size of pad 1          |
            //   |  |                  |   |   +-----------------+   |
            //   |  |    Pad0Bounds    |   |   |                 |   |
            //   |  |                  |   |   |     Pad1Bounds  |   |
            //   |  |      +------+    |   |   |     +------+    |   |
            //   |  |      |      |    |   |   |     |      |    |   |
            //   |  |      |  PSA |    |   |   |     |  PSA |    |   |
            //   |  |      |      |    |   |   |     |      |    |   |
            //   |  |      +------+    |   |   |     +------+    |   |
            //   |  |                  |   |   |                 |   |
            //   |  +------------------+   |   +-----------------+   |
            //   |                         |                         |
            //   +-------------------------+-------------------------+

            LeftPadBounds = new SIRectangle(SIDistance2D.Zero, InternalPadSize.X, InternalPadSize.Y);
            // The right pad starts one pad width plus the gap from the origin; for example, 400 mm
            // pads with a 10 mm gap put it at x = 410 mm.
            RightPadBounds = new SIRectangle(SIDistance2D.FromMillimeters(LeftPadBounds.Dimensions.X.Millimeters + leftRightPadGap.Millimeters, 0), InternalPadSize.X, InternalPadSize.Y);
            LeftPadSensitiveBounds = SIRectangle.Crop(LeftPadBounds, leftPadSensitiveAreaMargins);
            RightPadSensitiveBounds = SIRectangle.Crop(RightPadBounds, rightPadSensitiveAreaMargins);

            // now we define the position and size for the combo multipad, 
            // being careful to create the pad so that all sensitive 
            // areas are a constant distance from the edge of the pad:

            Rows = internalPadRows;
            // Each row runs across both pads, so 16 columns per pad gives 32 columns in all.
            Columns = 2 * internalPadColumns;

            // The overall width runs from the origin to the right edge of the right pad, so it
            // includes leftRightPadGap.
            Size = new SIDistance2D(RightPadBounds.Right, InternalPadSize.Y);

            // Spans from the bottom-left of the left sensitive area to the top-right of the right
            // one, so it includes the gap between the two sensitive areas.
            SensitiveBounds = new SIRectangle(
                new SIDistance2D(LeftPadSensitiveBounds.Left, LeftPadSensitiveBounds.Bottom),
                new SIDistance2D(RightPadSensitiveBounds.Right, RightPadSensitiveBounds.Top));

            // NOTE: the equations for determining the cell spacing for the multipad only work as long as:
            //       (a) the width and height of each internal pad is the same.
            //       (b) the size of the transition region between pads equals the width of each internal pad's sensitive area
            //    these restrictions shouldn't pose too much of a problem, as this multipad class is meant to only
            //    encompass IDENTICAL PAD LAYOUTS PLACED SIDE BY SIDE.  Thus, (a) works automatically, due to the requirement
            //    that the pads be identical; and (b) is enforced by trusting the caller to specify such that the following equations work.
            //    If they don't work, the alternative is to figure out a differing algorithm that does work in the case that (a) or (b) are not true,
            //    and strive to make it work for just the one generator of this multipad (which is the only one that should exist, anyways --
            //    if this algorithm fails for *that* case, it would need to be fixed to work for that case, *not* for any other case).

            CellSpacing = new SIDistance2D(
                LeftPadSensitiveBounds.Width / InternalPadColumns,
                LeftPadSensitiveBounds.Height / InternalPadRows);
        }


        public int InternalPadRows { get; private set; }
        public int InternalPadColumns { get; private set; }
        public SIDistance2D InternalPadSize { get; private set; }


        // convenience variables for internal calculations:
        public SIRectangle LeftPadBounds { get; private set; }
        public SIRectangle LeftPadSensitiveBounds { get; private set; }
        public SIRectangle RightPadBounds { get; private set; }
        public SIRectangle RightPadSensitiveBounds { get; private set; }


        public SIDistance2D Size { get; private set; }
        public SIRectangle SensitiveBounds { get; private set; }
        public SIDistance2D CellSpacing { get; private set; }
        public int Rows { get; private set; }
        public int Columns { get; private set; }
        public InternalPadLayoutType LayoutType
        {
            get { return InternalPadLayoutType.DualSideBySidePads; }
        }

        /// <summary>
        /// Returns one rectangle per cell with row 0 at the top, because rows are counted from the
        /// bottom when positions are computed.
        /// </summary>
        public SIRectangle[,] CalculateCellBounds(bool includeInsensitiveMargin)
        {
            var cellBounds = new SIRectangle[Rows, Columns];

            for (int cellRow = 0; cellRow < Rows; cellRow++)
            {
                for (int cellColumn = 0; cellColumn < Columns; cellColumn++)
                {
                    // Row indices run top to bottom while positions grow upward; with 10 rows, row
                    // 0 is placed at 9 cell spacings above the origin.
                    int cellRowFromBottom = Rows - 1 - cellRow;
                    
                    SIDistance2D hardwareCellLocationOffset;

                    // Columns below InternalPadColumns belong to the left pad; the rest are
                    // renumbered from zero on the right pad.
                    if (cellColumn < InternalPadColumns)
                    {
                        // if it's an internal pad on the left: 
                        hardwareCellLocationOffset = new SIDistance2D(cellColumn * CellSpacing.X, cellRowFromBottom * CellSpacing.Y) +
                                            (includeInsensitiveMargin
                                                ? LeftPadSensitiveBounds.BottomLeft
                                                : LeftPadBounds.BottomLeft);
                        // Every cell has the size of CellSpacing, taken from the left sensitive
                        // area, so the right pad is assumed to have the same cell size.
                        cellBounds[cellRow, cellColumn] = new SIRectangle(hardwareCellLocationOffset, CellSpacing.X, CellSpacing.Y);
                    }
                    else
                    {                       
                        // if it's an internal pad on the right:
                        var onRightColumn = cellColumn - InternalPadColumns;
                        // The column offset restarts at the right pad origin, so the gap between
                        // the pads lies between the last left column and the first right column
                        // instead of being spread across the cells.
                        hardwareCellLocationOffset = new SIDistance2D(onRightColumn * CellSpacing.X, cellRowFromBottom * CellSpacing.Y) +
                                            (includeInsensitiveMargin
                                                ? RightPadSensitiveBounds.BottomLeft
                                                : RightPadBounds.BottomLeft);
                        cellBounds[cellRow, cellColumn] = new SIRectangle(hardwareCellLocationOffset, CellSpacing.X, CellSpacing.Y);
                    }
                }
            }

            return cellBounds;
        }


    }
}
