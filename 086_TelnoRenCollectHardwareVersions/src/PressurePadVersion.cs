/*
 * Base for pressure pad models. Derived classes supply a version number and a layout, and this
 * class passes size, grid and spacing queries on to that layout. Cell rectangles are computed the
 * first time each margin setting is asked for, then kept for the object's lifetime in one of two
 * cached arrays. It also hands out default filter settings chosen by version number.
 */
using System;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Services.Logging;

namespace TelnoRen.Collect.HardwareVersions
{
    public abstract class PressurePadVersion
    {
        public abstract int Version { get; }

        // Note: This member has been made public in order to make the class definitions that inherits from this 
        // one easier to use (one code path to access the layout) for clients.
        public abstract IPressurePadLayout GenericLayout { get; }

        /// <summary>
        /// The protected internal setter lets test plate classes in this assembly change the device
        /// type after the pad is built.
        /// </summary>
        public PressurePadDeviceType MeasurementDeviceType { get; protected internal set; }
        public string MeasurementDeviceRevision { get; protected set; }
        public string MeasurementDeviceName
        {
            get { return MeasurementDeviceType.GetStringValue(); }
        }
        public string MeasurementDeviceManufacturer { get; protected set; }

        public string PressurePadName { get; protected set; }
        public string PressurePadManufacturer { get; protected set; }

        /// <summary>
        /// Start as null, are filled on first request, one for each margin flag, and are never
        /// cleared afterwards.
        /// </summary>
        private SIRectangle[,] _cachedCellBoundsWithInsensitiveMargin;
        private SIRectangle[,] _cachedCellBoundsWithOutInsensitiveMargin;

        public SIRectangle SensitiveBounds
        {
            get { return GenericLayout.SensitiveBounds; }
        }

        public SIDistance2D Size
        {
            get { return GenericLayout.Size; }
        }

        public int Rows
        {
            get { return GenericLayout.Rows;  }
        }

        public int Columns
        {
            get { return GenericLayout.Columns; }
        }

        public SIDistance2D CellSpacing
        {
            get { return GenericLayout.CellSpacing;  }
        }

        /// <summary>
        /// Rows times Columns; for example, a 32 by 32 grid has 1024 cells.
        /// </summary>
        public int CellCount
        {
            get { return Rows*Columns;  }
        }

        /// <summary>
        /// A virtual hook, so a derived pad can compute its grid another way. By default it asks
        /// the layout, and GetCellBounds caches whatever this returns.
        /// </summary>
        protected virtual SIRectangle[,] CalculateCellBounds(bool includeSensitiveMargin)
        {
            return GenericLayout.CalculateCellBounds(includeSensitiveMargin);
        }

        /// <summary>
        /// Reads the cached grid directly, so row and col must lie within Rows and Columns or the
        /// array access throws IndexOutOfRangeException.
        /// </summary>
        public SIRectangle GetCellBounds(int row, int col, bool includeInsensitiveMargin)
        {
            var cellBounds = GetCellBounds(includeInsensitiveMargin);
            return cellBounds[row, col];
        }

        /// <summary>
        /// The first call for each flag value computes and stores the grid. Later calls return that
        /// same array instance, so a caller that changes its elements changes the cached copy.
        /// </summary>
        public SIRectangle[,] GetCellBounds(bool includeInsensitiveMargin)
        {
            if (includeInsensitiveMargin)
            {
                if (_cachedCellBoundsWithInsensitiveMargin == null)
                {
                    _cachedCellBoundsWithInsensitiveMargin = CalculateCellBounds(includeInsensitiveMargin);
                }
                return _cachedCellBoundsWithInsensitiveMargin;
            }

            if (_cachedCellBoundsWithOutInsensitiveMargin == null)
            {
                _cachedCellBoundsWithOutInsensitiveMargin = CalculateCellBounds(includeInsensitiveMargin);
            }
            return _cachedCellBoundsWithOutInsensitiveMargin;
        }

        /// <summary>
        /// Picks filter parameters by Version, and versions 3 and 4 share one set. Any version
        /// outside 1 to 6 gets filter type 0, null parameters and a logged error, so callers must
        /// handle the null array.
        /// </summary>
        public void GetDefaultFilterSettings(out int filterType, out double[] filterParams)
        {
            filterType = 1;

            switch (Version)
            {
                case 1:
                    filterParams = new[]
                                       {
                                           103,
                                           1000,
                                           1,
                                           0.07
                                       }; 
                    return;
                case 2:
                    filterParams = new[]
                                       {
                                           201,
                                           1006,
                                           1,
                                           0.04
                                       };
                    return;
                case 3:
                case 4:
                    filterParams = new[]
                                       {
                                           200,
                                           1308,
                                           1,
                                           0.03
                                       }; 
                    return;
                case 5:
                    filterParams = new[]
                                       {
                                           0.0, 0.0, 1, 0.03
                                       };
                    return;
                case 6:
                    filterParams = new[] { 30, 500, 1, 0.03 };
                    return;
                default:
                    filterType = 0;
                    filterParams = null;
                    Log.Collect.Error("PressurePadVersion.GetPressureDataFilterSettings(): PP version " +
                        Version + " not supported!");
                    return;
            }
        }
    }
}
