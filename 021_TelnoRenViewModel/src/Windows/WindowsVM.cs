/*
 * Opens, closes and toggles one debug viewer window for the view. The debug viewer view model is
 * created on the first show and reused after that. Each open or close raises an event whose
 * handler does the real window change and returns a WindowStateChangeResult. Its CurrentState is
 * written back to the viewer's WindowState, so IsOpen always reflects what the handler last
 * reported. When the debug settings turn the viewer off, every operation returns without doing
 * anything, and exceptions in show or close are logged instead of rethrown.
 */
using System;
using TelnoRen.Logic;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.State;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using TelnoRen.ViewModel.Windows.DebugViewer;
using System.Windows;

namespace TelnoRen.ViewModel.Windows
{
    public class WindowsVM : IWindowsVM
    {
        private readonly AnalysisModel _analysisModel;
        private readonly StateModel _stateModel;
        private readonly DebugSettings _debugSettings;
        private readonly LightingControlModel _lightingControlModel;
        private readonly HardwareDeviceModel _deviceModel;
        private readonly AutoSwingCapture _autoSwingCapture;
        private readonly HardwareSettings _hardwareSettings;
        /// <summary>
        /// Handed on to the debug viewer when the viewer is first created.
        /// </summary>
        private IDialogsVM _dialogsVM;

        public WindowsVM(AnalysisModel analysisModel, StateModel stateModel, DebugSettings debugSettings,
            LightingControlModel lightingControlModel, HardwareDeviceModel deviceModel,
            AutoSwingCapture autoSwingCapture, HardwareSettings hardwareSettings, IDialogsVM dialogsVM)
        {
            // Only deviceModel is validated; the other dependencies are stored as given.
            if (deviceModel == null) throw new ArgumentNullException("deviceModel");

            _analysisModel = analysisModel;
            _stateModel = stateModel;
            _debugSettings = debugSettings;
            _lightingControlModel = lightingControlModel;
            _deviceModel = deviceModel;
            _autoSwingCapture = autoSwingCapture;
            _hardwareSettings = hardwareSettings;
            _dialogsVM = dialogsVM;
        }

        /// <summary>
        /// Request to show the debug viewer
        /// </summary>
        public event Func<IDebugViewerVM, WindowStateChangeResult> RequestsOpenDebugViewerWindow;

        /// <summary>
        /// Request to close the debug viewer
        /// </summary>
        public event Func<IDebugViewerVM, WindowStateChangeResult> RequestsCloseDebugViewerWindow;

        /// <summary>
        /// Null until the first successful show with the viewer enabled; afterwards the same
        /// instance keeps its state across close and reopen.
        /// </summary>
        public IDebugViewerVM DebugViewer { get; set; }

        public void ShowDebugViewerWindow()
        {
            try
            {
                if (!_debugSettings.EnableDebugViewer)
                    return;
                
                // Creating the viewer only when it is missing means that opening it again reuses
                // the earlier view model.
                if (DebugViewer == null)
                {
                    // Outside a running WPF application Application.Current is null, so this line
                    // throws; the catch below logs the exception.
                    DebugViewer = new DebugViewerVM(_analysisModel, _stateModel, _lightingControlModel, _deviceModel,
                        _autoSwingCapture, _debugSettings, _hardwareSettings, _dialogsVM, Application.Current.Dispatcher);
                }
                else
                {
                    // A second open is refused with a warning, and the open event is not raised
                    // again.
                    if (DebugViewer.WindowState.IsOpen)
                    {
                        Log.VM.Warn("DialogsVM.ShowDebugViewerDialog: Already opened.");
                        return;
                    }
                }

                // With no subscriber, nothing is opened and WindowState stays as it was.
                if (RequestsOpenDebugViewerWindow != null)
                {
                    var result = RequestsOpenDebugViewerWindow(DebugViewer);

                    // The state is recorded even when Completed is false, so a partial failure
                    // still leaves IsOpen matching what the handler reported.
                    DebugViewer.WindowState = result.CurrentState;

                    if (!result.Completed)
                    {
                        LogWindowStateChangeError(result, "Error opening window.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.VM.Error("WindowsVM.ShowDebugViewerWindow(): " + ex);
            }
        }

        /// <summary>
        /// Chooses from the recorded state: if no viewer exists yet or it is closed, it shows; if
        /// it is open, it closes.
        /// </summary>
        public void ToggleDebugViewerWindow()
        {
            if (!_debugSettings.EnableDebugViewer)
                return;

            if (DebugViewer == null || !DebugViewer.WindowState.IsOpen)
            {
                ShowDebugViewerWindow();
                return;
            }

            CloseDebugViewerWindow();
        }

        /// <summary>
        /// The context message fills placeholder {3}, so it prints first, followed by the friendly
        /// message, the technical message and the exception.
        /// </summary>
        private static void LogWindowStateChangeError(WindowStateChangeResult result, string contextMessage)
        {
           Log.VM.ErrorFormat("WindowsVM.LogWindowStateChangeError(): {3}\r\nFriendly message: \"{0}\"\r\nTechnical message: \"{1}\"\r\nException: \"{2}\"\r\n",
                result.FriendlyErrorMessage, result.TechnicalErrorMessage, result.ErrorException, contextMessage);
        }

        public void CloseDebugViewerWindow()
        {
            try
            {
                if (!_debugSettings.EnableDebugViewer)
                    return;

                // If close is called before any show, DebugViewer is null here; the exception is
                // caught and logged below.
                if (!DebugViewer.WindowState.IsOpen)
                {
                    Log.VM.Warn("WindowsVM.CloseDebugViewerWindow(): Already closed.");
                    return;
                }

                if (RequestsCloseDebugViewerWindow != null)
                {
                    var result = RequestsCloseDebugViewerWindow(DebugViewer);

                    // As with opening, the state reported by the handler is stored whether or not
                    // the close completed.
                    DebugViewer.WindowState = result.CurrentState;
                    
                    if (!result.Completed)
                    {
                        LogWindowStateChangeError(result, "Error opening window.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.VM.Error("WindowsVM.CloseDebugViewerWindow(): " + ex);
            }
        }
    }
}
