namespace MotionCatalyst.Present.UserControls.DataBoxes.CoPX
{
    using System.Windows.Controls;
    using MotionCatalyst.Present.UserControls.DataBoxes.Graph;

    /// <summary>
    /// The help control for the CoPX databox.
    /// </summary>
    public sealed partial class DataBoxControlCoPXHelp : UserControl
    {
        /// <summary>
        /// Default constructor for the CoPX databox help control.
        /// </summary>
        public DataBoxControlCoPXHelp()
        {
            // The text and images start empty. The scroll bar appears only when the filled-in rows
            // are taller than the view.
            this.InitializeComponent();
        }
    }
}
