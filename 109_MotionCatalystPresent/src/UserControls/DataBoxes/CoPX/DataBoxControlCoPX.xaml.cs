namespace MotionCatalyst.Present.UserControls.DataBoxes.CoPX
{
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32;

    /// <summary>
    /// The CoPX databox control.
    /// </summary>
    public sealed partial class DataBoxControlCoPX : UserControl
    {
        /// <summary>
        /// Default constructor for the CoPX databox control.
        /// </summary>
        public DataBoxControlCoPX()
        {
            // Graph and Warnings are usable only after InitializeComponent, and the warnings stack
            // draws above the graph.
            this.InitializeComponent();
        }
    }
}
