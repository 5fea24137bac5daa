/*
 * Supplies the test report mode with no child view models: tools, stack, hot keys, home menu,
 * tasks, login, bookmarks, takes stack and activity info all read as null, and Dispose does
 * nothing.
 */
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces.Assessment;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;

namespace TelnoRen.ViewModel.Design.Assessment;

public class TestReportModeDesignVM : ITestReportModeVM
{
    public IToolsVM? Tools => null;

    public IStackVM? Stack => null;

    public IHotKeyVM? HotKey => null;

    public IHomeMenuVM? HomeMenu => null;

    public ITasksProgressVM Tasks => null;

    public IObvaNexCurrentLoginVM? ObvaNexLogin => null;

    public IBookmarksVM? Bookmarks => null;

    public event Action? ExitTestReportModeRequested;

    public ITakesStackVM? TakesStackVM => null;

    public IActivityInfoVM? ActivityInfoVM => null;

    public void Dispose()
    {
    }
}
