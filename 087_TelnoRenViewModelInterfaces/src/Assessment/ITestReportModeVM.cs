namespace TelnoRen.ViewModel.Interfaces.Assessment;

/// <summary>
/// Test report mode reuses the assessment tools, hot keys, home menu and login panels.
/// </summary>
public interface ITestReportModeVM : IDisposable
{
    TelnoRen.ViewModel.Interfaces.Assessment.IToolsVM Tools { get; }
    TelnoRen.ViewModel.Interfaces.Assessment.IHotKeyVM HotKey { get; }
    TelnoRen.ViewModel.Interfaces.Assessment.IHomeMenuVM HomeMenu { get; }
    TelnoRen.ViewModel.Interfaces.Assessment.IObvaNexCurrentLoginVM ObvaNexLogin { get; }

    /// <summary>
    /// The host listens to this to leave report mode.
    /// </summary>
    event Action ExitTestReportModeRequested;
    ITakesStackVM TakesStackVM { get; }
    IActivityInfoVM ActivityInfoVM { get; }
}
