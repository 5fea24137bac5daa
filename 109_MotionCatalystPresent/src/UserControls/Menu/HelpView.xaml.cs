using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Menu
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl
    {
        public HelpView()
        {
            // Loads HelpView.xaml and creates HelpViewGrid; touching it before this yields null.
            InitializeComponent();
        }
    }
}
