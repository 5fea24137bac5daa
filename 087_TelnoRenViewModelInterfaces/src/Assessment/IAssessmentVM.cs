/*
 * Declares the assessment screen's top-level view model. It is a disposable container of child
 * view models for views, stack, tools, recording, hot keys, capture, menu, tasks, login, bookmarks
 * and student selection. It also has read-only playing, capturing and buffering flags, a
 * debug-view command and a parameterless ExistAssessmentRequested event.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users;

namespace TelnoRen.ViewModel.Interfaces.Assessment;

public interface IAssessmentVM: IDisposable
{
    bool IsPlaying { get; }
    bool IsCapturing { get; }
    bool IsBuffering { get; }

    IMultiViewVM MultiView { get; }
    IStackVM Stack { get; }
    IToolsVM Tools { get; }
    IRecordingVM Recording { get; }
    IHotKeyVM HotKey { get; }
    IAnalysisCaptureVM AssessmentCapture { get; }
    IHomeMenuVM HomeMenu { get; }
    ITasksProgressVM Tasks { get; }

    IObvaNexCurrentLoginVM ObvaNexLogin { get; }
    IBookmarksVM Bookmarks { get; }
    ISelectStudentOrGroupDialogVM SelectStudentOrGroupDialog { get; }

    ICommand ShowDebugViewCommand { get; }

    event Action ExistAssessmentRequested;
}
