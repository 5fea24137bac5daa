/*
 * Code-behind that only loads the control's XAML-defined layout.
 */
namespace TelnoRen.Present.GUI
{
    public partial class TwoSwingAnalysisTabGridControl
    {
        public TwoSwingAnalysisTabGridControl()
        {
            InitializeComponent();
        }
    }
}
