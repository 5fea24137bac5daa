/*
 * Supplies design-time sample data for a motion plate version picker: the constructor stores a
 * MotionPlateVersion, copies its version number and builds the display label through ToString,
 * which reads the size, cell count and release year from that stored version.
 */
using System;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Common.Units;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class MotionPlateVersionSelectorDesignVM : ViewModelBase, IMotionPlateVersionSelectorVM
    {
        #region Members
        private readonly MotionPlateVersion _mpVersion;

        private string _friendlyName;
        public string FriendlyName
        {
            get { return _friendlyName; }
            set
            {
                SetValue(ref _friendlyName, value, false);
            }
        }

        private int _version;
        public int Version
        {
            get { return _version; }
            set
            {
                SetValue(ref _version, value, false);
            }
        }
        #endregion Members

        #region Constructors
        public MotionPlateVersionSelectorDesignVM(MotionPlateVersion mpVersion)
        {
            _mpVersion = mpVersion;
            Version = mpVersion.Version;
            // Runs after _mpVersion is assigned, because ToString reads it.
            FriendlyName = ToString();
        }
        #endregion Constructors

        #region Overrides
        public override string ToString()
        {
            // Without a force plate the pressure pad's size is used; otherwise the force plate's
            // dimensions are used.
            SIDistance2D size = _mpVersion.ForcePlate == null ? new SIDistance2D(_mpVersion.PressurePad.Size.X, (_mpVersion.PressurePad.Size).Y) : _mpVersion.ForcePlate.Dimensions;
            int numCells = _mpVersion.PressurePad.Rows * _mpVersion.PressurePad.Columns;
            int year = _mpVersion.ReleaseDate.Year;

            // Each side is converted to a whole number of centimetres; a pad with 32 rows and 64
            // columns gives 2048 cells.
            return string.Format("{0} - {1}x{2} cm, {3} cells ({4})", _mpVersion.Name,
                Convert.ToInt16(size.Centimeters.X), Convert.ToInt16(size.Centimeters.Y), numCells, year);
        }
        #endregion Overrides
    }
}
