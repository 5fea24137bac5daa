namespace MotionCatalyst.Present.UserControls.DataBoxes.Empty
{
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32;

    /// <summary>
    /// The Empty databox control.
    /// </summary>
    public sealed partial class DataBoxEmptyControl : UserControl
    {
        /// <summary>
        /// Default constructor for the Empty databox control.
        /// </summary>
        public DataBoxEmptyControl()
        {
            // InitializeComponent sets InfoContent and the grids. The label has no content here,
            // so the panel stays blank until something sets it.
            this.InitializeComponent();
        }
    }
}
