using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using System;

namespace TelnoRen.ViewModel.Interfaces.Assessment
{
    /// <summary>
    /// View model for the "Report" mode of the assessment tab, a playback-style mode with a
    /// serpentine takes stack on the left, the active take in the center, and an activity info panel
    /// on the right. Used to generate screenshots to include in a test report.
    /// </summary>
    public interface ITestReportModeVM : IDisposable
    {
        /// <summary>
        /// Shared drawing/tools VM for the Report mode drawing toolbar, separate from the main
        /// tab's tools so the toolbars do not interact.
        /// </summary>
        IToolsVM Tools { get; }

        /// <summary>
        /// Shared hot key VM for the Report mode tab, used to attach the compact HotKey controls
        /// next to the drawing toolbar.
        /// </summary>
        IHotKeyVM HotKey { get; }
        /// <summary>
        /// Separate from the main tab's home menu and login VMs, as with Tools and HotKey.
        /// </summary>
        IHomeMenuVM HomeMenu { get; }
        IObvaNexCurrentLoginVM ObvaNexLogin { get; }

        /// <summary>
        /// Raised when the user requests to exit the Report tab.
        /// </summary>
        event Action ExitTestReportModeRequested;

        /// <summary>
        /// Serpentine takes stack shown on the left in Report mode.
        /// </summary>
        ITakesStackVM TakesStackVM { get; }

        /// <summary>
        /// Activity info panel shown on the right in Report mode.
        /// </summary>
        IActivityInfoVM ActivityInfoVM { get; }
    }
}
