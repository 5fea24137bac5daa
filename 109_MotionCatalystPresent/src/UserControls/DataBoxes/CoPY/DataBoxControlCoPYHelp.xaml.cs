namespace MotionCatalyst.Present.UserControls.DataBoxes.CoPY
{
    using System.Windows.Controls;
    using MotionCatalyst.Present.UserControls.DataBoxes.Graph;

    /// <summary>
    /// The help control for the CoPY databox.
    /// </summary>
    public sealed partial class DataBoxControlCoPYHelp : UserControl
    {
        /// <summary>
        /// Default constructor for the CoPY databox help control.
        /// </summary>
        public DataBoxControlCoPYHelp()
        {
            // Each of the five Auto rows takes its content's height. The text blocks and images
            // are empty here, so the panel has no height until they are filled.
            this.InitializeComponent();
        }
    }
}
