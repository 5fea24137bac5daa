namespace MotionCatalyst.Present.UserControls.DataBoxes.CoPY
{
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32;

    /// <summary>
    /// The CoPY databox control.
    /// </summary>
    public sealed partial class DataBoxControlCoPY : UserControl
    {
        /// <summary>
        /// Default constructor for the CoPY databox control.
        /// </summary>
        public DataBoxControlCoPY()
        {
            // InitializeComponent wires up Graph and Warnings, and the warnings draw over the
            // graph in the same cell.
            this.InitializeComponent();
        }
    }
}
