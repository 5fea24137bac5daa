namespace TelnoRen.Present.GUI.DebugView
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PressureDataDebugView.xaml
    /// </summary>
    public partial class PressureDataDebugView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PressureDataDebugView" /> class.
        /// </summary>
        public PressureDataDebugView()
        {
            // Loads the XAML, which holds only an empty Grid, so the view shows nothing until
            // content is added there.
            this.InitializeComponent();
        }
    }
}
