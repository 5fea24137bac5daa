namespace TelnoRen.Present.GUI.UserControls.DataBoxes.COG
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DataBoxCOGControlHelp.xaml
    /// </summary>
    public partial class DataBoxCOGControlHelp : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataBoxCOGControlHelp" /> class.
        /// </summary>
        public DataBoxCOGControlHelp()
        {
            // Loads the help layout: a text block inside a scroll viewer, so long help text
            // scrolls within the control.
            this.InitializeComponent();
        }
    }
}
