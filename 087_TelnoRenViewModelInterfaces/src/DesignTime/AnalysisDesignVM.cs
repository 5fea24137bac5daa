using System;
using System.Collections.Generic;
using System.Windows.Input;
using TelnoRen.Model.Interfaces;
using TelnoRen.Present.Common;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class AnalysisDesignVM : IAnalysisVM, IDisposable
    {
        /// <summary>
        /// Only these five children are created. Mail, Hotkey, Tools, Dialogs, Tasks and the other
        /// child properties have private setters that nothing here calls, so they stay null for the
        /// object's whole life.
        /// </summary>
        public AnalysisDesignVM()
        {
            QuickStartPanel = new QuickStartPanelDesignVM();
            MultiView = new MultiViewDesignVM();
            Playback = new PlaybackDesignVM();
            Stack = new StackDesignVM();
            AnalysisSession = new AnalysisSessionDesignVM();
        }

        public AnalysisViewModeEnum ViewMode { get; set; }

        public IMailVM Mail { get; private set; }

        public IHotKeyVM Hotkey { get; private set; }

        public IToolsVM Tools { get; private set; }

        public IStackVM Stack { get; private set; }
        public IAnalysisSessionVM AnalysisSession { get; private set; }
        public IMultiViewVM MultiView { get; private set; }
        public IAnalysisLessonRecordingVM AnalysisLessonRecording { get; private set; }
        public IAnalysisCaptureVM AnalysisCapture { get; private set; }
        public IQuickStartPanelVM QuickStartPanel { get; private set; }
        public IDialogsVM Dialogs { get; private set; }
        public IImportDVWizardVM ImportDV { get; private set; }
        public IStudentScreenVM StudentScreen { get; private set; }
        public IMouseCursorVM MouseCursorNotification { get; private set; }
        public AnalysisModeEnum Mode { get; set; }

        public IPlaybackVM Playback { get; private set; }

        /// <summary>
        /// Returns null on every read, so a button bound to it gets no command to run.
        /// </summary>
        public ICommand BackToMainMenuCommand { get { return null; } }

        public ITake ActiveLaunchMonitorTake { get; set; }

        public ITasksProgressVM Tasks { get; private set; }

        public event Action ShowEndSessionDialog;
        public event Action ShowSwingExplorerDialog;
        public event Action ShowCaptureDialog;
        public event Action RequestExitAnalysisScreen;
        public event Action<string, string> ShowWarningDialog;
        public event Action RequestUploadInProgressDialog;

        /// <summary>
        /// Does nothing, because the instance holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
