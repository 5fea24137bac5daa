using System.Windows;

namespace TelnoRen.Present.Dalretix
{
    /// <summary>
    /// Interaction logic for GraphViewerWindow.xaml
    /// </summary>
    public partial class GraphViewerWindow : Window
    {
        public GraphViewerWindow()
        {
            // Loads the XAML; the GraphViewerControl field is null until this runs.
            InitializeComponent();
        }
    }
}
