namespace TelnoRen.Present.GUI.UserControls.DataBoxes.SwingDynamics
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DataBoxSwingDynamicsControlHelp.xaml
    /// </summary>
    public partial class DataBoxSwingDynamicsControlHelp : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataBoxSwingDynamicsControlHelp" /> class.
        /// </summary>
        public DataBoxSwingDynamicsControlHelp()
        {
            // Loads the layout: a scroll viewer around an empty grid, so the panel shows no help
            // text yet.
            this.InitializeComponent();
        }
    }
}
