using System.Windows.Controls;

namespace MotionCatalyst.Present.Dialogs
{
    /// <summary>
    /// The launch-monitor panel of the explorer filters.
    /// </summary>
    public sealed partial class LaunchMonitorPanelControl : UserControl
    {
        /// <summary>
        /// Shows carry, spin rate and smash factor; the figures are filled in from outside this
        /// class.
        /// </summary>
        public LaunchMonitorPanelControl()
        {
            InitializeComponent();
        }
    }
}
