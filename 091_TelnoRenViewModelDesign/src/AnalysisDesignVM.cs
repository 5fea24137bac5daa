/*
 * Assembles an IAnalysisVM from other design view models. The constructor creates most child view
 * models, and StationSwitcher comes from a field initializer. Members it does not assign stay
 * null: Mail, Hotkey, Tools, AnalysisCapture, Dialogs, ImportDV, FeedbackScreen,
 * MouseCursorNotification, Bookmarks, the student and group editors, SelectActivity, HomeMenuVM
 * and SettingsVM. Dispose forwards only to the MultiView, Playback and Stack children.
 */
namespace TelnoRen.ViewModel.Design;

using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.WpfFramework.Commands;
using MelraLin.Utils.Types;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.ViewModel;
using TelnoRen.ViewModel.Design.Assessment;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Menu;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

public sealed class AnalysisDesignVM : IAnalysisVM
{
    /// <summary>
    /// ReactiveCommand.Create with an empty action yields a command that can execute but does
    /// nothing, the same as CloseTakeCommand.
    /// </summary>
    public ICommand ShowDebugView2Command { get; } = ReactiveCommand.Create(() => { });

    /// <summary>
    /// Twelve children are created here; because the get-only ones can only be set in the
    /// constructor, MultiView, Playback and Stack are never null when Dispose runs.
    /// </summary>
    public AnalysisDesignVM()
    {
        this.QuickStartPanel = new QuickStartPanelDesignVM();
        this.MultiView = new MultiViewDesignVM();
        this.Playback = new PlaybackDesignVM();
        this.Stack = new StackDesignVM();
        this.AnalysisSession = new AnalysisSessionDesignVM();

        this.ObvaNexLoginVM = new ObvaNexCurrentLoginDesignVM();
        this.AnalysisLessonRecording = new AnalysisLessonRecordingDesignVM();
        this.Tasks = new TasksProgressDesignVM();
        this.StudentsAndGroups = new ChangeStudentOrGroupDesignVM();
        this.Sync = new SyncToolDesignVM();

        this.DataVisuals = new Analysis.DataVisuals.DataVisualsSettingsDesignVM();
        this.MotionCapture = new Analysis.DataVisuals.MotionCapture.MotionCaptureSettingsDesignVM();
    }

    public ViewMode ViewMode { get; set; }

    /// <summary>
    /// Always true; the activity selector is shown regardless of state.
    /// </summary>
    public bool ShowActivitySelector => true;
    /// <summary>
    /// The private setters are never called, so IsPlaying, IsCapturing and IsBuffering stay false.
    /// </summary>
    public bool IsPlaying { get; private set; }
    public bool IsCapturing { get; private set; }
    public bool IsBuffering { get; private set; }

    public IMailVM Mail { get; private set; }
    public IHotKeyVM Hotkey { get; private set; }
    public IToolsVM Tools { get; private set; }

    public IStackVM Stack { get; }

    public ICommand CloseTakeCommand { get; } = ReactiveCommand.Create(() => { });

    /// <summary>
    /// Gets the analysis session view data context containing state for the current analysis interface.
    /// </summary>
    public IAnalysisSessionVM AnalysisSession { get; }

    public IMultiViewVM MultiView { get; }

    public IAnalysisLessonRecordingVM AnalysisLessonRecording { get; }
    /// <summary>
    /// Left null here even though an AnalysisCaptureDesignVM type exists, so bindings through
    /// AnalysisCapture find nothing.
    /// </summary>
    public IAnalysisCaptureVM AnalysisCapture { get; private set; }
    public IQuickStartPanelVM QuickStartPanel { get; }

    public IDialogsVM Dialogs { get; private set; }
    public IImportDVWizardVM ImportDV { get; private set; }
    public IFeedbackScreenVM FeedbackScreen { get; private set; }

    public IMouseCursorVM MouseCursorNotification { get; private set; }
    public AnalysisModeEnum Mode { get; set; }
    public IPlaybackVM Playback { get; }
    public ISyncToolVM Sync { get; set; }

    /// <summary>
    /// BackToMainMenuCommand, ShowObvaNexDialogCommand and Branding are expression-bodied and
    /// return null on every read.
    /// </summary>
    public ICommand BackToMainMenuCommand => null;
    public ITasksProgressVM Tasks { get; }

    public ICommand ShowObvaNexDialogCommand => null;

    public IObvaNexCurrentLoginVM ObvaNexLoginVM { get; }

    public IBookmarksVM Bookmarks { get; private set; }

    public IDataVisualsSettingsVM DataVisuals { get; }

    public IMotionCaptureSettingsVM MotionCapture { get; }

    /// <summary>
    /// Fixed help text, returned unchanged on every read.
    /// </summary>
    public string BookmarkHelpText => "Please set the bookmarks to start of take away, top of backswing and impact to get the correct numbers and graphs. Drag the bookmarks to the different key moments of the swing.";
    /// <summary>
    /// None of the events declared in this class are ever raised by it.
    /// </summary>
    public event Action RequestExitApplication;
    public IChangeStudentOrGroupVM StudentsAndGroups { get; set; }
    public IChooseNewStudentOrGroupVM ChooseNewStudentOrGroup { get; set; }
    public ICreateOrEditGroupVM CreateOrEditGroup { get; set; }
    public ICreateOrEditStudentVM CreateOrEditStudent { get; set; }
    public ISelectActivityVM SelectActivity { get; set; }

    /// <summary>
    /// Runs as a field initializer, before the constructor body.
    /// </summary>
    public IStationSwitcherVM StationSwitcher { get; } = new StationSwitcherDesignVM();

    /// <summary>
    /// Returns an already-completed task, so callers that await it continue synchronously.
    /// </summary>
    public Task SetUiLoadedAsync()
    {
        return Task.CompletedTask;
    }

    public event Action<IEndSessionDialogVM, Action<EndSessionResultEnum>> ShowEndSessionDialog;

    public IBrandingVM Branding => null;

    public event Action RequestExitAnalysisScreen;
    public event Action<string, string> ShowWarningDialog;
    public event Action RequestUploadInProgressDialog;
    public event Action<IObvaNexDialogVM> ShowObvaNexDialog;
    public IHomeMenuVM HomeMenuVM { get; set; }
    public ISettingsVM SettingsVM { get; set; }

    /// <summary>
    /// Disposal happens in this order; if one child's Dispose throws, the children after it are not
    /// disposed.
    /// </summary>
    public void Dispose()
    {
        this.MultiView.Dispose();
        this.Playback.Dispose();
        this.Stack.Dispose();
    }
}
