/*
 * Diagnostic window that shows system and capture state in six labels. It subscribes to workspace
 * and capture state events when it is built and runs the state handler once to fill the labels.
 * Each handler posts its label updates through the window's Dispatcher, so the UI is touched on
 * the dispatcher thread whichever thread raised the event.
 */
using System;
using TelnoRen.Model.State;
using TelnoRen.Model.System;
using System.Windows;
using System.Windows.Threading;

namespace TelnoRen.Present.GUI.Views
{
    public partial class DevelopmentView : System.Windows.Window
    {
        public DevelopmentView()
        {
            InitializeComponent();

            StateModel.Instance.Workspace.SystemStateChanged += Work_SystemStateChanged;
            StateModel.Instance.Capture.StateChanged += CaptureState_StateChanged;
            // Runs once with the current state so Label1 and Label6 have content before any event
            // arrives.
            Work_SystemStateChanged(StateModel.Instance.Workspace.SystemState, StateModel.Instance.Workspace.PreviousState);
        }

        private void CaptureState_StateChanged()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                Label2.Content = "Capture started: " + StateModel.Instance.Capture.IsCapturing;
                Label3.Content = "Force plate OK: " + StateModel.Instance.Capture.ForcePlateDone;
                Label4.Content = "Launch monitor OK: " + StateModel.Instance.Capture.LaunchMonitorDone;
                Label5.Content = "Video OK: " + StateModel.Instance.Capture.VideoDone;

                // Label6 is also written by Work_SystemStateChanged with a different prefix, so it
                // shows whichever handler ran last.
                Label6.Content = "Capture finished: " +
                                 SystemModel.Instance.Data.HardwareData.Data.PressurePad.Count;
            }));
        }

        private void Work_SystemStateChanged(SystemStateEnum currentState, SystemStateEnum previousState)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Reads the state from StateModel and ignores the handler's arguments.
                Label1.Content = "System state: " + Enum.GetName(typeof(SystemStateEnum), StateModel.Instance.Workspace.SystemState);
                Label6.Content = "Tactilus data: " + SystemModel.Instance.Data.HardwareData.Data.PressurePad.Count;
            }));
        }

    }
}
