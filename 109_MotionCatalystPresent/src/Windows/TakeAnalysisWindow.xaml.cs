using System.Windows;

namespace MotionCatalyst.Present.Windows
{
    /// <summary>
    /// The diagrams of one take (ITakeAnalysisWindowVM), one plot each; the workflow rule that opens it disposes
    /// the view model when it closes.
    /// </summary>
    public partial class TakeAnalysisWindow : Window
    {
        public TakeAnalysisWindow()
        {
            InitializeComponent();
        }
    }
}
