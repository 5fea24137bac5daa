/*
 * Root contract of the analysis screen. One disposable object gathers the child view models the
 * screen binds to and reports whether it is playing, capturing or buffering. Its events ask the
 * host to exit the screen or the application, show a warning, show the upload-in-progress dialog,
 * or show an IObvaNexDialogVM. Because it extends IDisposable, whoever creates the implementation
 * is responsible for disposing it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Analysis.DataBoxes;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Menu;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IAnalysisVM: IDisposable
    {

        event Action RequestExitAnalysisScreen;
        /// <summary>
        /// This is the only event declared with a nullable annotation, so an implementation may
        /// leave it without handlers and must check before invoking it.
        /// </summary>
        event Action<string, string>? ShowWarningDialog;
        event Action RequestUploadInProgressDialog;
        event Action<IObvaNexDialogVM> ShowObvaNexDialog;
        event Action RequestExitApplication;

        bool IsPlaying { get; }
        bool IsCapturing { get; }
        bool IsBuffering { get; }
        IMailVM Mail { get; }
        IHotKeyVM Hotkey { get; }
        IToolsVM Tools { get; }
        IStackVM Stack { get; }
        /// <summary>
        /// These four student and group view models are the only settable children. An
        /// implementation can swap them at runtime, so bindings must cope with a replaced instance.
        /// </summary>
        IChangeStudentOrGroupVM StudentsAndGroups { get; set; }
        IChooseNewStudentOrGroupVM ChooseNewStudentOrGroup { get; set; }
        ICreateOrEditGroupVM CreateOrEditGroup { get; set; }
        ICreateOrEditStudentVM CreateOrEditStudent { get; set; }

        IAnalysisSessionVM AnalysisSession { get; }
        IMultiViewVM MultiView { get; }
        IAnalysisLessonRecordingVM AnalysisLessonRecording { get; }
        IAnalysisCaptureVM AnalysisCapture { get; }
        ISelectActivityVM SelectActivity { get; }
        IDialogsVM Dialogs { get; }
        IMouseCursorVM MouseCursorNotification { get; }
        IPlaybackVM Playback { get; }
        ITasksProgressVM Tasks { get; }
        string BookmarkHelpText { get; }
        ICommand ShowObvaNexDialogCommand { get; }
        IObvaNexCurrentLoginVM ObvaNexLoginVM { get; }
        IBrandingVM Branding { get; }
        IBookmarksVM Bookmarks { get; }
        IDataVisualsSettingsVM DataVisuals { get; }
        IMotionCaptureSettingsVM MotionCapture { get; }
        ISyncToolVM Sync { get; }

         /// <summary>
         /// This is the only asynchronous member. Callers should await the returned Task so that
         /// failures surface instead of being lost.
         /// </summary>
         Task SetUiLoadedAsync();
        IHomeMenuVM HomeMenuVM { get; }
        ISettingsVM SettingsVM { get; }
        ICommand ShowDebugView2Command { get; }
        bool ShowActivitySelector { get; }
        IStationSwitcherVM StationSwitcher { get; }
    }
}
