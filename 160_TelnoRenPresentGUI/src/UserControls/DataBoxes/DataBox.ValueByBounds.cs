using System.Windows;
using TelnoRen.Common.Units;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    /// <summary>
    /// Value for a Data Cell indexed by row and column with double precision 
    /// values for the real bounds, an integer value and computed bounds field 
    /// filled in relative to the current cell pixel size.
    /// </summary>
    struct SampleCell
    {
        /// <summary>
        /// Zero-based row index
        /// </summary>
        public int Row;

        /// <summary>
        /// Zero-based column index
        /// </summary>
        public int Col;

        /// <summary>
        /// Real bounds of the cell element relative to this data box
        /// </summary>
        public SIRectangle RealBounds;

        /// <summary>
        /// Actual value for the sample cell
        /// </summary>
        public int Value;

        /// <summary>
        /// Actual pixel size in pixels of the cell element bounds relative to this data box
        /// </summary>
        public Rect PixelBounds;

    }
}
