/*
 * Declares the disposable test report mode view model. It exposes tools, hot key, home menu and
 * login child view models through fully qualified names, a takes stack, activity info, and a
 * parameterless exit-request event.
 */
namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface ITestReportModeVM : IDisposable
{
    TelnoRen.ViewModel.Interfaces.IToolsVM Tools { get; }
    TelnoRen.ViewModel.Interfaces.IHotKeyVM HotKey { get; }
    TelnoRen.ViewModel.Interfaces.IHomeMenuVM HomeMenu { get; }
    TelnoRen.ViewModel.Interfaces.IObvaNexCurrentLoginVM ObvaNexLogin { get; }

    event Action ExitTestReportModeRequested;
    ITakesStackVM TakesStackVM { get; }
    IActivityInfoVM ActivityInfoVM { get; }
}
