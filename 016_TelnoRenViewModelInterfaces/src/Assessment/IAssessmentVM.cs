/*
 * Makes up the assessment screen from child view models for the multi-view, stack, tools,
 * recording, hot keys, capture, home menu, tasks, login, bookmarks, student or group selection and
 * station switching. Playback, capture and buffering state are read-only. ExistAssessmentRequested
 * is raised with no arguments.
 */
using TelnoRen.ViewModel.Interfaces.Dialogs.Users;
using System;

namespace TelnoRen.ViewModel.Interfaces.Assessment
{
    public interface IAssessmentVM : IDisposable
    {
        bool IsPlaying { get; }
        bool IsCapturing { get; }
        bool IsBuffering { get; }

        public IMultiViewVM MultiView { get; }

        public IStackVM Stack { get; }

        public IToolsVM Tools { get; }

        public IRecordingVM Recording { get; }

        public IHotKeyVM HotKey { get; }

        public IAnalysisCaptureVM AssessmentCapture { get; }

        public IHomeMenuVM HomeMenu { get; }

        public ITasksProgressVM Tasks { get; }

        public IObvaNexCurrentLoginVM ObvaNexLogin { get; }
        IBookmarksVM Bookmarks { get; }

        ISelectStudentOrGroupDialogVM SelectStudentOrGroupDialog { get; }

        IStationSwitcherVM StationSwitcher { get; }

 		System.Windows.Input.ICommand ShowDebugViewCommand { get; }

        event System.Action ExistAssessmentRequested;
    }
}
