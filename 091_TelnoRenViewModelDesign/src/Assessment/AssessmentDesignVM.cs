/*
 * Provides the assessment screen with a constant playback state, playing but neither capturing nor
 * buffering, and with every capture child view model in the region reading as null. The station
 * switcher is the only child actually built, and the debug-view command runs an empty action.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users;

namespace TelnoRen.ViewModel.Design.Assessment;

public class AssessmentDesignVM : IAssessmentVM
{
    public bool IsPlaying => true;
    public bool IsCapturing => false;
    public bool IsBuffering => false;

    #region ICaptureVM
    public IMultiViewVM? MultiView => null;

    public IToolsVM? Tools => null;

    public IRecordingVM? Recording => null;

    public IStackVM? Stack => null;

    public IHotKeyVM? HotKey => null;

    public IAnalysisCaptureVM? AssessmentCapture => null;

    public IHomeMenuVM? HomeMenu => null;

    public ITasksProgressVM Tasks => null;

    

    public IObvaNexCurrentLoginVM? ObvaNexLogin => null;

    public IBookmarksVM? Bookmarks => null;
    public ISelectStudentOrGroupDialogVM? SelectStudentOrGroupDialog => null;

    public event Action? ExistAssessmentRequested;
    #endregion


    public void Dispose()
    {
    }

    /// <summary>
    /// A new StationSwitcherDesignVM per instance, which brings its two-station list.
    /// </summary>
    public IStationSwitcherVM StationSwitcher { get; } = new StationSwitcherDesignVM();

    public ICommand ShowDebugViewCommand { get; } = ReactiveCommand.Create(() => { });
}
