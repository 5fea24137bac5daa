using System;
using System.Windows;
using System.Windows.Input;
using TelnoRen.Common;
using TelnoRen.Model.Dialogs;
using TelnoRen.Model.State;
using TelnoRen.Present.GUI.Resources;
using TelnoRen.Present.GUI.Views;

namespace TelnoRen.Present.GUI.Controllers
{
    public class HotkeyController
    {
        /// <summary>
        /// Starts true, and only the interaction state handler changes it.
        /// </summary>
        public bool HotKeysEnabled { get; private set; }
        private const Key PlayKey = Key.Space;
        private const Key StepForwardKey = Key.Right;
        private const Key StepBackwardKey = Key.Left;
        private const Key PlaybackSpeedUp = Key.Up;
        private const Key PlaybackSpeedDown = Key.Down;
        private const Key ArmKey = Key.A;
        private const Key TriggerKey = Key.H;
        private const Key DALRETIXKey = Key.I;

        private AnalysisView analysisView;
        private VideoPlaybackController playbackController;
        private AnalysisViewInteractionController interactionController;
        private TelnoRenMainGui mainGui;

        public HotkeyController(Window owner)
        {
            HotKeysEnabled = true;
            // Preview events tunnel from the window down before focused child controls see the
            // key. That is why the playback keys set e.Handled, which keeps focused buttons or
            // lists from also acting on Space or the arrows.
            owner.PreviewKeyDown += KeyDown;
            owner.PreviewMouseWheel += MouseWheel;
            mainGui = owner as TelnoRenMainGui;
            StateModel.Instance.Interaction.InteractionStateChanged += Interaction_InteractionStateChanged;
        }


        void Interaction_InteractionStateChanged(InteractionStateEnum interactionState)
        {
            switch (interactionState)
            {
                case InteractionStateEnum.OnDataBoxChanging:
                    HotKeysEnabled = false;
                    break;
                case InteractionStateEnum.OnWorking:
                    HotKeysEnabled = true;
                    break;
                case InteractionStateEnum.OnEditingSession:
                    HotKeysEnabled = false;
                    break;
                default:
                    // Any state without a case throws, so a new InteractionStateEnum member needs
                    // a case here before it is raised.
                    throw new ArgumentOutOfRangeException("interactionState");
            }
        }

        private void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!HotKeysEnabled) return;

            var curArea = StateModel.Instance.Workspace.SystemState;
            // Delta is 120 per standard notch, scaled by the system scroll-lines setting. For
            // example, one notch up with 3 lines gives 120*3/120 = 3. Integer division turns a
            // smaller delta, such as 30 with 3 lines, into 0, which is ignored.
            var delta = e.Delta*System.Windows.Forms.SystemInformation.MouseWheelScrollLines/120;
            // Only the sign is kept: delta/|delta| is +1 or -1, so each wheel event steps exactly
            // one frame whatever the scroll-lines setting is.
            if (curArea == SystemStateEnum.OnAnalyzing && Math.Abs(delta) > 0)
                mainGui.AnalysisView.InteractionController.PlayBackController.StepFrames(delta/Math.Abs(delta));
        }

        /// <summary>
        /// Shortcuts act only while analysing. mainGui is null if the owner window is not
        /// TelnoRenMainGui, and then these calls throw.
        /// </summary>
        public void KeyDown(object sender, KeyEventArgs e)
        {
            if (HotKeysEnabled == false) return;
                var curArea = StateModel.Instance.Workspace.SystemState;
            if (curArea == SystemStateEnum.OnAnalyzing)
            {
                switch (e.Key)
                {
                    // These keys are caught but do nothing and are not marked handled, so they
                    // still reach other handlers.
                    case Key.PageUp:
                        break;
                    case Key.PageDown:
                        break;
                    case Key.End:
                        break;
                    case Key.Home:
                        break;
                    case Key.Up:
                        break;
                    case Key.Down:
                        break;
                    case Key.H:
                        break;
                    case Key.Space:
                        // Play or pause is chosen from the controller's current Running flag, so
                        // the key always flips the state it finds.
                        if (mainGui.AnalysisView.InteractionController.PlayBackController.Running == false)
                        {
                            mainGui.AnalysisView.InteractionController.PlayBackController.Play();
                        }
                        else
                        {
                            mainGui.AnalysisView.InteractionController.PlayBackController.Pause();
                        }
                        e.Handled = true;
                        break;
                    case Key.Right:
                        // The test is exact equality, so Shift held together with Ctrl or Alt
                        // takes the one-frame branch.
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            mainGui.AnalysisView.InteractionController.PlayBackController.StepFrames(10);
                        }
                        else
                        {
                            mainGui.AnalysisView.InteractionController.PlayBackController.StepFrames(1);
                        }
                        e.Handled = true;
                        break;
                    case Key.Left:
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            mainGui.AnalysisView.InteractionController.PlayBackController.StepFrames(-10);
                        }
                        else
                        {
                            mainGui.AnalysisView.InteractionController.PlayBackController.StepFrames(-1);
                        }
                        e.Handled = true;
                        break;
                    case Key.A:
                        break;
                    // This key is not marked handled. A missing tool is skipped by the
                    // null-conditional, and any exception is only logged, so a failing dialog does
                    // not break key handling.
                    case Key.I:       // DALRETIX
                        try
                        {
                            var iw = DialogModel.Instance.DALRETIXTool;
                            iw?.ToggleVisible();
                        }
                        catch (Exception ex)
                        {
                            TelnoRen.Common.Log.Debug("Could not show/hide DALRETIXTool. " + ex.Message);
                        }
                        break;
                }
            }
        }
    }
}
