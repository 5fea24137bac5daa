using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using TelnoRen.Backend;
using TelnoRen.Common;
using TelnoRen.Licensing;
using TelnoRen.Logic;
using TelnoRen.Model.Data;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.State;
using TelnoRen.Model.System;
using TelnoRen.Present.Dialogs;
using TelnoRen.Present.GUI.CustomControls;
using TelnoRen.Present.GUI.Dialogs;
using TelnoRen.Present.GUI.Drawing;
using TelnoRen.Present.GUI.UserControls;
using TelnoRen.Present.GUI.Views;
using TelnoRen.Present.Interfaces;
using TelnoRen.Present.Common;
using TelnoRen.Present.Notification;
using TelnoRen.Present.Views;
using TelnoRen.Present.Views.Wizards.ImportDV;
using TelnoRen.Present.Views.Wizards.Report;

namespace TelnoRen.Present.GUI.Controllers
{
    public class AnalysisViewInteractionController : IExplicitLoadUnload
    {
        #region Private Fields

        private readonly AnalysisView m_AnalysisView;
        private readonly TelnoRenMainGui ownerWindow;

        // DataBoxes and GroupBox
        private readonly SwingDataGroupBoxControl swingData; // Holds the 6 designer programmed databoxes

        private readonly ToolsGroupBoxControl tools;

        /// <summary>
        /// Adorner shown while dragging
        /// </summary>
        private DragAdorner adorner;

        // Private fields related to drag and drop functionality.
        private bool dragHasLeftScope;

        private HotkeyController hotkeyController;

        private AdornerLayer layer;

        /// <summary>
        /// Holds a reference to the SwingLibrary window
        /// </summary>
        private SwingLibrary2 library;

        private readonly VideoCaptureController videoCaptureController;
        private readonly VideoControlControl videoControl;

        private readonly VideoPlaybackController videoPlaybackController;
        private readonly VideoWindowInteractionController videoWindowController;

        /// <summary>
        /// Holds a reference to the report maker window
        /// </summary>
        private ReportMaker reportMaker;

        private ScrollViewer stackScroller;

        private TabItem _nextTab; // Used to store the next tab to be opened after a fade out animation

        #endregion Private Fields

        #region Public Constructors

        public AnalysisViewInteractionController(
            TelnoRenMainGui ownerWindow,
            AnalysisView analysisView)
        {
            this.ownerWindow = ownerWindow;
            // The workspace starts in single swing mode to match the tab that ExplicitLoad
            // selects.
            StateModel.Instance.Workspace.CurrentViewMode = ViewMode.SingleSwing;
            tools = analysisView.ToolsGroupBoxControl;
            swingData = analysisView.SingleSwingView.SwingDataGroupBoxControl;
            VideoSliderControl slider = analysisView.VideoControlControl.VideoSliderControl;
            videoControl = analysisView.VideoControlControl;

            m_AnalysisView = analysisView;

            new MouseCursorNotification(StateModel.Instance, ownerWindow);

            // VideoPlayback was constructed with references to the two VideoViewControls,
            // the position slider control and VideoPlayback needs to be informed how to be wired together.
            videoPlaybackController = new VideoPlaybackController(
                ownerWindow,
                analysisView.SingleSwingView,
                analysisView.TwoSwingView,
                videoControl,
                slider);
            videoCaptureController = new VideoCaptureController(
                ownerWindow,
                analysisView.SingleSwingView,
                analysisView.TwoSwingView,
                videoControl);
            videoWindowController = new VideoWindowInteractionController(
                videoPlaybackController,
                tools,
                analysisView);

            // Events
            #region Wire up events

            analysisView.EndSessionButton.Click += EndSessionButtonClick;

            // If user changes his mind and doesn't want to record after all, have a method called if armbutton is toggled off

            analysisView.ARMControl.ARMToggleButton.Click += ArmButton_Click;

            analysisView.ARMControl.ManualRecordToggleButton.Click += RecordButtonClick;

            analysisView.AnalysisTab.SelectionChanged += AnalysisTabSelectionChanged;

            // All three video surfaces share one drop handler, which picks the target slot by the
            // sender.
            this.m_AnalysisView.SingleSwingView.Video.PreviewDrop += MultiVideoWindowControlPreviewDrop;
            this.m_AnalysisView.SingleSwingView.Video.AllowDrop = true;
            this.m_AnalysisView.TwoSwingView.VideoA.PreviewDrop += MultiVideoWindowControlPreviewDrop;
            this.m_AnalysisView.TwoSwingView.VideoA.AllowDrop = true;
            this.m_AnalysisView.TwoSwingView.VideoB.PreviewDrop += MultiVideoWindowControlPreviewDrop;
            this.m_AnalysisView.TwoSwingView.VideoB.AllowDrop = true;

            m_AnalysisView.ClearStackButton.Click += ClearStackButton_Click;
            m_AnalysisView.DeleteAllButton.Click += DeleteAllButton_Click;
            StateModel.Instance.Workspace.StackTakes.CollectionChanged += StackTakes_CollectionChanged;

            // Connect with model events
            StateModel.Instance.Workspace.TakeOpened += Workspace_TakeOpened;

            StateModel.Instance.Workspace.TakeClosed += Workspace_TakeClosed;

            StateModel.Instance.Workspace.TakeDeleted += Workspace_TakeDeleted;

            this.m_AnalysisView.SingleSwingView.ViewportControl.RatingControl.RatingChanged +=
                RatingControl_RatingChanged_ViewportA;

            this.m_AnalysisView.TwoSwingView.ViewportControlA.RatingControl.RatingChanged +=
                RatingControl_RatingChanged_ViewportA;

            this.m_AnalysisView.TwoSwingView.ViewportControlB.RatingControl.RatingChanged +=
                RatingControl_RatingChanged_ViewportB;

            // EVENT HANDLERS FOR LOAD SWING
            m_AnalysisView.SingleSwingView.ViewportControl.OpenLibraryButton.Click += OpenLibraryButtonClick;
            m_AnalysisView.TwoSwingView.ViewportControlA.OpenLibraryButton.Click += OpenLibraryButtonClick;
            m_AnalysisView.TwoSwingView.ViewportControlB.OpenLibraryButton.Click += OpenLibraryButtonClick;

            // EVENT HANDLERS FOR REPORT SWING
            this.m_AnalysisView.SingleSwingView.ViewportControl.ReportButton.Click += this.ReportButton_Click;
            this.m_AnalysisView.TwoSwingView.ViewportControlA.ReportButton.Click += this.ReportButton_Click;

            this.m_AnalysisView.VideoControlControl.LockToggleButton.Click += this.LockToggleButton_Click;

            // EVENT HANDLER FOR SCROLLING BUTTONS
            m_AnalysisView.ScrollRightButton.Click += ScrollRightButton_Click;
            m_AnalysisView.ScrollLeftButton.Click += ScrollLeftButton_Click;

            // Listen for program state changes
            StateModel.Instance.Workspace.SystemStateChanged += Workspace_SystemStateChanged;
            StateModel.Instance.Workspace.ActiveStudentChanged += Workspace_ActiveStudentChanged;
            StateModel.Instance.Workspace.GUIStateChanged += WorkspaceGuiStateChanged;
            var manualRecordButton = m_AnalysisView.ARMControl.ManualRecordToggleButton;
            // Manual record starts disabled and is enabled only by the capture readiness events.
            manualRecordButton.IsEnabled = false;

            // Wire up import button
            m_AnalysisView.ARMControl.ImportFromCameraButton.Click += ImportFromCameraButton_Click;

            //ARM system latch has been released
            TelnoRenSystem.Instance.AutoSwingCapture.ReadyToCaptureChanged += AutoSwingCapture_ReadyToCaptureChanged;

            TelnoRenSystem.Instance.AutoSwingCapture.AutoSwingCaptureEvents += AutoSwingCapture_AutoSwingCaptureEvents;

            StateModel.Instance.Workspace.BallHitTriggered += Work_BallHitTriggered;

            m_AnalysisView.VideoListBox.ItemsSource = StateModel.Instance.Workspace.StackTakes;

            this.m_AnalysisView.Loaded += this.m_AnalysisView_Loaded;

            // On window close, both video controllers unload so their events stop before the
            // window is gone.
            ownerWindow.Closing += (sender, e) =>
                {
                    // Make sure video is "un"playbacked etc. Stop all events
                    videoPlaybackController.Unload();
                    videoCaptureController.Unload();
                };

            hotkeyController = new HotkeyController(this.ownerWindow);

            #endregion Wire up events

            // Update databox layout to let it know how many it is suppose to initialize.
            swingData.UpdateDataBoxLayout();
            m_AnalysisView.TwoSwingView.UpdateDataBoxLayout();

            // We need to catc the mouseLeftButtonDown event so it doesn't kick off the drag drop move in the list box.
            m_AnalysisView.VideoListBox.PreviewMouseLeftButtonDown += VideoListBox_PreviewMouseLeftButtonDown;
            //// by default no record indicator.
            m_AnalysisView.VideoControlControl.IsEnabled = false;
        }

        #endregion Public Constructors

        #region Public Properties

        public VideoPlaybackController PlayBackController
        {
            get
            {
                return videoPlaybackController;
            }
        }

        public FrameworkElement DragScope { get; set; }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Disables the playback GUI if the deleted take is being played back.
        /// </summary>
        /// <param name="take"></param>
        /// <param name="session"></param>
        private void Workspace_TakeDeleted(ITake take, ISession session)
        {
            // Playback controls are disabled only when the deleted take is open in one of the two
            // slots; deleting any other take leaves playback as it is.
            if (take == StateModel.Instance.Workspace.ActivePlaybackTakeA || take == StateModel.Instance.Workspace.ActivePlaybackTakeB)
            {
                m_AnalysisView.VideoControlControl.DisablePlaybackGUI();
            }
        }

        /// <summary>
        /// Launces the dv import wizard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImportFromCameraButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ImportDVWizard
                    {
                        Owner = ownerWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                    };

            dialog.ShowDialog();
        }

        /// <summary>
        /// Make sure the main tab colapses into single swing mode.
        /// </summary>
        /// <param name="mode"></param>
        private void WorkspaceGuiStateChanged(ViewMode mode)
        {
            // Any mode other than SingleSwing selects the two swing tab.
            if (mode == ViewMode.SingleSwing)
            {
                m_AnalysisView.AnalysisTab.SelectedIndex = 0;
            }
            else
            {
                m_AnalysisView.AnalysisTab.SelectedItem = m_AnalysisView.TwoSwingTab;
            }
        }

        private void ReportButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new ReportWizard();
            dialog.Show();
        }

        private void StackTakes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Enable/Disable clear stack button
            if (sender is ObservableCollection<ITake>)            
            {
                // All four stack buttons follow the count, so an empty stack cannot be cleared,
                // deleted or scrolled.
                if ((sender as ObservableCollection<ITake>).Count > 0)
                {
                    m_AnalysisView.ClearStackButton.IsEnabled = true;
                    m_AnalysisView.DeleteAllButton.IsEnabled = true;
                    m_AnalysisView.ScrollLeftButton.IsEnabled = true;
                    m_AnalysisView.ScrollRightButton.IsEnabled = true;
                }
                else
                {
                    m_AnalysisView.ClearStackButton.IsEnabled = false;
                    m_AnalysisView.DeleteAllButton.IsEnabled = false;
                    m_AnalysisView.ScrollLeftButton.IsEnabled = false;
                    m_AnalysisView.ScrollRightButton.IsEnabled = false;
                }
            }
        }

        private void ClearStackButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageDialog.ShowQuestionDialog(ownerWindow, "Remove all items from stack", "Are you sure you want to remove all items from the stack?\n\nYour recordings will not be deleted and can be reopened from the Swing Library.", MessageBoxButton.YesNo) ==
                MessageBoxResult.Yes)
            {
                StateModel.Instance.Workspace.StackTakes.Clear();
            }
        }

        private void DeleteAllButton_Click(object sender, RoutedEventArgs e)
        {
            if (MessageDialog.ShowQuestionDialog(ownerWindow, "Delete all items from stack", "Are you sure you want to delete all items from the stack?\n\nYour recordings will be permanently deleted and can't be restored.", MessageBoxButton.YesNo) ==
                MessageBoxResult.Yes)
            {
                // Takes are gathered in a separate list because removing them from StackTakes
                // while the foreach runs would throw for a changed collection.
                var tempList = new ObservableCollection<ITake>();
                foreach (var take in StateModel.Instance.Workspace.StackTakes)                
                {
                    Mouse.SetCursor(Cursors.Wait);
                    if (take != null)
                    {
                        Session session = (Session)take.Session;
                    }

                    // We need to delete the take from the database as well. Do it before we remove it from the observable collection.
                    try {

                        // The take is removed from the stack only after the database delete
                        // succeeds; a take that fails stays on the stack and the failure is only
                        // logged.
                        DataModel.Instance.Persistence.Database.Repository.DeleteTake(take);
                        tempList.Add(take);
                    }
                    catch (Exception e2)
                    {
                        // The log line reads take.Session.Student, so a take without a session or
                        // student would throw inside this catch.
                        Log.Print("Failed to delete take from stack with take id: " + take.id + " from student: " + take.Session.Student.FullName);
                    }

                    Mouse.SetCursor(null);
                }

                foreach (var t in tempList)
                {                    
                    // Make sure the take we are trying to remove is actually there before attempting the removal.
                    if (StateModel.Instance.Workspace.StackTakes.Contains(t))
                    {
                        StateModel.Instance.Workspace.StackTakes.Remove(t);
                    }
                }
            }
        }

        /// <summary>
        /// Event that goes to the database and updates the numerical rating in the database.
        /// Yes there's redundancy for what is basically the exact same code. The reason is readability.
        /// Interpreting 2 lines of code is easier than interpreting a loops and finding the right control.
        /// 
        /// Right now there's no way to programatically match a control to a viewport. Controls are not
        /// coupled to the viewport, and viewport should not be coupled to a control. 
        /// (maybe in wpf 4.0 multibindings will help us here).
        /// </summary>
        private void RatingControl_RatingChanged_ViewportA(RatingEnum rating)
        {
            var take = GetActiveTake(ViewPort.ViewPortA);
            if (take != null)
            {
                // The rating is written on the live take and flushed straight away, so it is saved
                // without waiting for the session to end.
                take.Rating = rating;
                TelnoRenSystem.Instance.Model.Data.Persistence.Database.Repository.FlushScope();
            }
        }

        /// <summary>
        /// Read the first RatingControl_RatingChanged_ViewportA for explanation
        /// </summary>
        private void RatingControl_RatingChanged_ViewportB(RatingEnum rating)
        {
            var take = GetActiveTake(ViewPort.ViewPortB);
            if (take != null)
            {
                take.Rating = rating;                
                TelnoRenSystem.Instance.Model.Data.Persistence.Database.Repository.FlushScope();
            }
        }

        /// <summary>
        /// Update placehoder text when an active student changes.
        /// </summary>
        private void Workspace_ActiveStudentChanged(IStudent student1)
        {
            m_AnalysisView.FirstnameLabel.Content = student1.FullName;
        }

        /// <summary>
        /// Locks the video bookmarks on or off
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LockToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Checked means unlocked: the toggle's checked state unlocks bookmarks and the
            // unchecked state locks them.
            if (((ToggleButton)sender).IsChecked.Value)
            {
                // Unlock
                videoPlaybackController.UnlockVideoBookmarks();
            }
            else
            {
                // Lock
                videoPlaybackController.LockVideoBookmarks();
            }
        }

        /// <summary>
        /// Finds the scrollviewer of the video listbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_AnalysisView_Loaded(object sender, RoutedEventArgs e)
        {
            // The scroll viewer exists only once the listbox template is applied, so it is looked
            // up on Loaded; the scroll buttons use this cached value.
            this.stackScroller = this.FindScroll(m_AnalysisView.VideoListBox);
        }

        private void AutoSwingCapture_AutoSwingCaptureEvents(AutoSwingCaptureEventType eventType, object value)
        {
            // Capture events can arrive off the UI thread, so the button update is sent to the
            // window dispatcher.
            this.ownerWindow.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal, (Action)(() =>
                    {
                        var b = AutoSwingCapture.IsReadyToCapture;
                        m_AnalysisView.ARMControl.ManualRecordToggleButton.IsEnabled = b;

                        switch (eventType)
                        {
                            // An aborted capture leaves ARM through the same path as a manual
                            // disarm, which puts the button and system state back in step.
                            case AutoSwingCaptureEventType.CaptureAborted:
                                this.DisableARM();
                                break;
                        }
                    }));
        }
        /// <summary>
        /// Scrolls the scroller to the left
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollLeftButton_Click(object sender, RoutedEventArgs e)
        {
            this.stackScroller.PageLeft();
        }

        /// <summary>
        /// Scrolls the scroller to the right
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollRightButton_Click(object sender, RoutedEventArgs e)
        {
            this.stackScroller.PageRight();
        }

        /// <summary>
        /// Returns the scrollviewer of the dependency object listbox
        /// </summary>
        /// <param name="listBox"></param>
        /// <returns></returns>
        public ScrollViewer FindScroll(DependencyObject listBox)
        {
            // The lookup takes the first visual child to be a Border holding the ScrollViewer; any
            // other template gives null.
            if (VisualTreeHelper.GetChildrenCount(listBox) > 0)
            {
                var border = VisualTreeHelper.GetChild(listBox, 0) as Border;
                if (border == null)
                {
                    return null;
                }

                var scroller = border.Child as ScrollViewer;
                return scroller;
            }

            return null;
        }

        /// <summary>
        /// Sets the buttons on the screen based on what state the program is currently running in.
        /// </summary>
        /// <param name="currentState"></param>
        /// <param name="previousState"></param>
        private void Workspace_SystemStateChanged(SystemStateEnum currentState, SystemStateEnum previousState)
        {
            // Video controls are enabled only in Recorded; in Armed only the viewport buttons are
            // enabled, and in every other state both are turned off.
            if (currentState != SystemStateEnum.Recorded && currentState != SystemStateEnum.Armed)
            {
                m_AnalysisView.VideoControlControl.IsEnabled = false;
                videoWindowController.SetButtonsEnabled(false);
            }
            else if (currentState == SystemStateEnum.Recorded)
            {
                m_AnalysisView.VideoControlControl.IsEnabled = true;
                videoWindowController.SetButtonsEnabled(true);
            }
            else
            {
                videoWindowController.SetButtonsEnabled(true);
            }

            var recordButtonToggle = m_AnalysisView.ARMControl.ManualRecordToggleButton;
            // Disabling and re-enabling the record button go through the dispatcher, the same way
            // as the capture events, so these updates and the ones from capture events are applied
            // in the order they were queued.
            if (currentState == SystemStateEnum.Captured || currentState == SystemStateEnum.Recording)
                this.ownerWindow.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal, (Action)(() => recordButtonToggle.IsEnabled = false));

            // Manual record is offered only when the system is armed and capture reports ready;
            // Armed alone is not enough.
            if (currentState == SystemStateEnum.Armed && AutoSwingCapture.IsReadyToCapture)
                this.ownerWindow.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal, (Action)(() => recordButtonToggle.IsEnabled = true));

            // Update databox layout anyway
            swingData.UpdateDataBoxLayout();
        }

        /// <summary>
        /// Enables the manual record button when the capture readiness changes.
        /// </summary>
        private void AutoSwingCapture_ReadyToCaptureChanged()
        {
            Action act = () =>
            {
                var manualRecordButton = m_AnalysisView.ARMControl.ManualRecordToggleButton;
                manualRecordButton.IsEnabled = AutoSwingCapture.IsReadyToCapture;
            };

            //// this time tell the dispatcher we need to run this has a normal priority
            this.ownerWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, act);
        }

        /// <summary>
        /// Launches the capture dialog when a ball hit is triggered
        /// </summary>
        private void Work_BallHitTriggered()
        {
            // The ball hit can be raised from a capture thread; the dialog is created on the UI
            // thread with the window passed in as its owner.
            this.ownerWindow.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal, new Action<TelnoRenMainGui>((window) =>
                {
                    try
                    {
                        var dialog =
                            new CaptureDialog
                                {
                                    Owner = window,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                    Topmost = true
                                };
                        this.videoCaptureController.ConfigCaptureDialog(dialog);
                        // ShowDialog blocks until the capture dialog closes; the replay element is
                        // cleared only afterwards so the dialog stops holding it.
                        dialog.ShowDialog();
                        dialog.SetVideoReplayElement(null);
                    }
                    catch
                    {
                    }
                }), this.ownerWindow);
        }

        /// <summary>
        /// Helper function that figures out the active take based on the viewport.
        /// </summary>
        /// <param name="viewPort"></param>
        /// <returns></returns>
        private Take GetActiveTake(ViewPort viewPort)
        {
            var work = StateModel.Instance.Workspace;
            if (viewPort == ViewPort.ViewPortA)
            {
                return work.ActivePlaybackTakeA;
            }

            return work.ActivePlaybackTakeB;
        }

        /// <summary>
        /// On take close casll funcitons to update the gui.
        /// If all takes are closed playback GUI is disabled.
        /// </summary>
        private void Workspace_TakeClosed(ViewPort slot, ITake take)
        {
            // The playback controller closes the slot before the labels are cleared; a closed slot
            // A clears both views that share it.
            videoPlaybackController.CloseTake(slot, take);
            if (slot == ViewPort.ViewPortA)
            {
                m_AnalysisView.TwoSwingView.ViewportControlA.ActiveTakeLabel.Content = String.Empty;
                m_AnalysisView.SingleSwingView.ViewportControl.ActiveTakeLabel.Content = String.Empty;
            }
            else
            {
                m_AnalysisView.TwoSwingView.ViewportControlB.ActiveTakeLabel.Content = String.Empty;
            }

            // When both slots are empty, playback is stopped and its GUI disabled, so no position
            // or controls remain for an empty view.
            if (SystemModel.Instance.State.Workspace.ActivePlaybackTakeA == null &&
                SystemModel.Instance.State.Workspace.ActivePlaybackTakeB == null)
            {
                videoPlaybackController.Deactivate();
                m_AnalysisView.VideoControlControl.DisablePlaybackGUI();
            }

            swingData.UpdateDataBoxLayout();
            m_AnalysisView.TwoSwingView.UpdateDataBoxLayout();
        }

        private void Workspace_TakeOpened(ViewPort slot, ITake take)
        {
            // Opening a take for playback always ends capture first; without this step the capture
            // handlers would keep driving the video views.
            if (StateModel.Instance.Workspace.SystemState == SystemStateEnum.Armed)
            {
                DisableARM();
            }

            // Playback is activated only once, so a second take opened into the other slot does
            // not attach the handlers again.
            if (!videoPlaybackController.IsActive)
            {
                videoPlaybackController.Activate(StateModel.Instance.Workspace.CurrentViewMode);
            }

            // Every opened take moves the system into Recorded, which is the state the tab switch
            // and the ARM logic read to decide on playback.
            StateModel.Instance.Workspace.SystemState = SystemStateEnum.Recorded;

            // Opening into slot B while in single swing mode changes to the two swing view,
            // because slot B is shown only there.
            if (StateModel.Instance.Workspace.CurrentViewMode == ViewMode.SingleSwing &&
                slot == ViewPort.ViewPortB)
            {
                StateModel.Instance.Workspace.CurrentViewMode = ViewMode.TwoSwing;
                m_AnalysisView.AnalysisTab.SelectedItem = m_AnalysisView.TwoSwingTab;
            }

            // Single swing and two swing viewport A always show the same take, so both get the
            // same buttons, label and rating.
            if (StateModel.Instance.Workspace.CurrentViewMode == ViewMode.SingleSwing)
            {
                m_AnalysisView.SingleSwingView.ViewportControl.PlaybackEnableDisableViewportButtons(take);
                m_AnalysisView.TwoSwingView.ViewportControlA.PlaybackEnableDisableViewportButtons(take);

                // Place take name in viewport
                m_AnalysisView.SingleSwingView.ViewportControl.ActiveTakeLabel.Content = take.Session.Student.FullName;
                m_AnalysisView.TwoSwingView.ViewportControlA.ActiveTakeLabel.Content = take.Session.Student.FullName;
                
                // Update the rating so we know what rating this swing has
                m_AnalysisView.SingleSwingView.ViewportControl.RatingControl.ShowRating(take);
                m_AnalysisView.TwoSwingView.ViewportControlA.RatingControl.ShowRating(take);

                m_AnalysisView.SingleSwingView.ViewportControl.RatingControl.EnableRating();
                m_AnalysisView.TwoSwingView.ViewportControlA.RatingControl.EnableRating();
            }
            else if (slot == ViewPort.ViewPortA)
            {
                m_AnalysisView.SingleSwingView.ViewportControl.PlaybackEnableDisableViewportButtons(take);
                m_AnalysisView.TwoSwingView.ViewportControlA.PlaybackEnableDisableViewportButtons(take);

                // Update the rating so we know what rating this swing has
                m_AnalysisView.SingleSwingView.ViewportControl.RatingControl.ShowRating(take);
                m_AnalysisView.TwoSwingView.ViewportControlA.RatingControl.ShowRating(take);

                // Place take name in viewport
                m_AnalysisView.SingleSwingView.ViewportControl.ActiveTakeLabel.Content = take.Session.Student.FullName;
                m_AnalysisView.TwoSwingView.ViewportControlA.ActiveTakeLabel.Content = take.Session.Student.FullName;

                m_AnalysisView.SingleSwingView.ViewportControl.RatingControl.EnableRating();
                m_AnalysisView.TwoSwingView.ViewportControlA.RatingControl.EnableRating();
            }
            else
            {
                // simply change the label, can't both playback videos in a 2 swing session
                m_AnalysisView.TwoSwingView.ViewportControlB.ActiveTakeLabel.Content = take.Session.Student.FullName;
                m_AnalysisView.TwoSwingView.ViewportControlB.PlaybackEnableDisableViewportButtons(take);
                m_AnalysisView.TwoSwingView.ViewportControlB.RatingControl.ShowRating(take);
                m_AnalysisView.TwoSwingView.ViewportControlB.RatingControl.EnableRating();
            }

            // Add the take to the dockpanel to the right
            if (!StateModel.Instance.Workspace.StackTakes.Contains(take))
            {
                StateModel.Instance.Workspace.StackTakes.Add(take);
            }

            // Finally ask the active video playback controller to open the take.
            videoPlaybackController.OpenTake(slot, take);
            // Add this take to the list of recently touched (opened) takes within the session
            StateModel.Instance.Workspace.TouchedTakesInSession.Add(take);

           // Update data box layout to lay everything out.
            swingData.UpdateDataBoxLayout();
            m_AnalysisView.TwoSwingView.UpdateDataBoxLayout();

            // Listeners are told the take is ready only as the last step, after playback and the
            // databoxes have been set up.
            StateModel.Instance.Workspace.OnTakeReadyForPlayback(take, take.Session);
        }

        private void VideoListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click on a Take opens it, and only into slot A; when the take is
            // already in slot A, it is not opened again.
            if (e.ClickCount == 2 && m_AnalysisView.VideoListBox.SelectedItem is Take)
            {
                if (StateModel.Instance.Workspace.ActivePlaybackTakeA !=
                    m_AnalysisView.VideoListBox.SelectedItem as Take)
                {
                    StateModel.Instance.Workspace.OpenTake(ViewPort.ViewPortA,
                        m_AnalysisView.VideoListBox.SelectedItem as Take);
                }
            }
        }

        private void SwingLibrary_Closed(object sender, EventArgs e)
        {
            FindAndPlayStoryboard(m_AnalysisView, "HideLibrary");
            // The Closed handler removes itself, so the next library window starts with a single
            // subscription.
            library.Closed -= SwingLibrary_Closed;

            m_AnalysisView.SingleSwingView.Video.AllowDrop = true;
            m_AnalysisView.TwoSwingView.VideoA.AllowDrop = true;
            m_AnalysisView.TwoSwingView.VideoB.AllowDrop = true;
        }

        private void RecordButtonClick(object sender, RoutedEventArgs e)
        {
            videoCaptureController.RecordButton_Click(sender, e);
        }

        #region LoadSwingEvent

        /// <summary>
        /// Handles the click event from the Load Swing buttons
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenLibraryButtonClick(object sender, RoutedEventArgs e)
        {
            // ARM need to be disabled before we can load any antother swing.
            if (StateModel.Instance.Workspace.SystemState == SystemStateEnum.Armed)
            {
                DisableARM();
            }

            FindAndPlayStoryboard(m_AnalysisView, "ShowLibrary");

            // Stop playback if playing
            if (StateModel.Instance.Workspace.SystemState == SystemStateEnum.Recorded)
                videoPlaybackController.Pause();

            // Create new instance of load swing window.
            library = new SwingLibrary2();

            // Set the parent (owner) of the new Load Swing Window as the owner telnoren main gui
            if (sender.Equals(m_AnalysisView.SingleSwingView.ViewportControl.OpenLibraryButton))
            {
                library.ViewPort = ViewPort.ViewPortA;
                library.Owner = ownerWindow;
            }
            // If the user clicked the button in the two swing viewport A, set the view port for the library to 1
            else if (sender.Equals(m_AnalysisView.TwoSwingView.ViewportControlA.OpenLibraryButton))
            {
                library.ViewPort = ViewPort.ViewPortA;
                library.Owner = ownerWindow;
            }
            // If the user clicked the button in the two swing viewport B, set the view port for the library to 2
            else if (sender.Equals(m_AnalysisView.TwoSwingView.ViewportControlB.OpenLibraryButton))
            {
                library.ViewPort = ViewPort.ViewPortB;
                library.Owner = ownerWindow;
            }

            // Drops on the videos are turned off while the library is open and turned back on in
            // SwingLibrary_Closed.
            m_AnalysisView.SingleSwingView.Video.AllowDrop = false;
            m_AnalysisView.TwoSwingView.VideoA.AllowDrop = false;
            m_AnalysisView.TwoSwingView.VideoB.AllowDrop = false;

            library.Closed += this.SwingLibrary_Closed;
            // ShowDialog blocks, so the Topmost resets below run only after the library has
            // closed.
            library.ShowDialog();

            ownerWindow.Topmost = false;
            library.Topmost = false;
        }
        #endregion LoadSwingEvent

        #region ReportSwingEvent

        /// <summary>
        /// Handles the drop events from each video control
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void MultiVideoWindowControlPreviewDrop(object sender, DragEventArgs e)
        {
            var work = StateModel.Instance.Workspace;
            // Only a Take is handled; any other dropped data is ignored.
            if (e.Data.GetDataPresent(typeof(Take)))
            {
                var take = (Take)(e.Data.GetData(typeof(Take)));

                // Check where we are dropping our videos too. Viewport A or B in a two swing.
                if (sender.Equals(m_AnalysisView.TwoSwingView.VideoB))
                {
                    if(StateModel.Instance.Workspace.SystemState == SystemStateEnum.Armed)
                        DisableARM();

                    // Do not just fire from events stored in shared state. Visual gui widgets need to be updated first.
                    // So the videoPlayback controller must be told to playback the take in a specific slot.
                    // state can then be updated by the event firing.
                    if (take != work.ActivePlaybackTakeB)
                        work.OpenTake(ViewPort.ViewPortB, take);
                }
                else if (sender.Equals(m_AnalysisView.TwoSwingView.VideoA))
                {
                    if (StateModel.Instance.Workspace.SystemState == SystemStateEnum.Armed)
                        DisableARM();

                    if (take != work.ActivePlaybackTakeA)
                        work.OpenTake(ViewPort.ViewPortA, take);
                }
                else if (sender.Equals(m_AnalysisView.SingleSwingView.Video))
                {
                    // If the system is in record mode we turn it off and allow playback from the library
                    if (work.SystemState == SystemStateEnum.Armed)                    
                        DisableARM();
                    
                    // Only open take in the Viewport A if the take is not already placed in there
                    if (take != work.ActivePlaybackTakeA)
                        work.OpenTake(ViewPort.ViewPortA, take);
                }
            }
        }
        #endregion ReportSwingEvent

        #region Analysis Tab Functions

        /// <summary>
        /// Disables all the Like/Dislike buttons for one swing and for two swing functions
        /// </summary>
        private void DisableRatingButtons()
        {
            if (StateModel.Instance.Workspace.CurrentViewMode == ViewMode.SingleSwing)
            {
                m_AnalysisView.SingleSwingView.ViewportControl.RatingControl.DisableRating();
            }
            m_AnalysisView.TwoSwingView.ViewportControlA.RatingControl.DisableRating();
            m_AnalysisView.TwoSwingView.ViewportControlB.RatingControl.DisableRating();
        }

        /// <summary>
        /// Eventhandler for clicking on the different tabs. This switches the view configuration.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnalysisTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            IList addedItems = e.AddedItems;
            // A change that only removes items leaves the view mode and playback as they are.
            if (addedItems.Count > 0)
            {
                if (addedItems.Count > 1)
                {
                    throw new Exception(
                        "More than one tab was selected. Please select only one tab at the time");
                }

                var newItem = e.AddedItems[0] as TabItem;
                if (newItem == null)
                {
                    return;
                }

                // One swing
                if (newItem.Content is SingleSwingView)
                {
                    // Set global state to represent view properly
                    StateModel.Instance.Workspace.CurrentViewMode = ViewMode.SingleSwing;
                    // Copy over the current video view from two swing to the one swing view.
                    m_AnalysisView.SingleSwingView.CurrentView = m_AnalysisView.TwoSwingView.CurrentViewA;
                    m_AnalysisView.TwoSwingView.Databox1.Unbind();
                    m_AnalysisView.TwoSwingView.Databox2.Unbind();
                    m_AnalysisView.TwoSwingView.Databox3.Unbind();
                    m_AnalysisView.TwoSwingView.Databox4.Unbind();

                    swingData.UpdateDataBoxLayout();
                }

                // Two swing
                else if (newItem.Content is TwoSwingView)
                {
                    StateModel.Instance.Workspace.CurrentViewMode = ViewMode.TwoSwing;
                    m_AnalysisView.TwoSwingView.CurrentViewA = m_AnalysisView.SingleSwingView.CurrentView;
                    m_AnalysisView.SingleSwingView.SwingDataGroupBoxControl.Box1.Unbind();
                    m_AnalysisView.SingleSwingView.SwingDataGroupBoxControl.Box2.Unbind();
                    m_AnalysisView.SingleSwingView.SwingDataGroupBoxControl.Box3.Unbind();
                    m_AnalysisView.SingleSwingView.SwingDataGroupBoxControl.Box4.Unbind();
                    m_AnalysisView.TwoSwingView.UpdateDataBoxLayout();
                }

                // Update the playback
                if (StateModel.Instance.Workspace.SystemState == SystemStateEnum.Recorded)
                {
                    videoCaptureController.Deactivate();
                    videoPlaybackController.Activate(StateModel.Instance.Workspace.CurrentViewMode);
                }
                else if (StateModel.Instance.Workspace.SystemState == SystemStateEnum.Armed)
                {
                    videoPlaybackController.Deactivate();
                    videoCaptureController.Activate(StateModel.Instance.Workspace.CurrentViewMode);
                }
            }
        }
        #endregion Analysis Tab Functions

        #region Session Tab Functions

        /// <summary>
        /// Switches to the next tab when the fade out animation has completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FadeOutCompleted(object sender, EventArgs e)
        {
            ownerWindow.MainTab.SelectedItem = _nextTab;
        }

        /// <summary>
        /// Event handler for EndSessionButton Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EndSessionButtonClick(object sender, RoutedEventArgs e)
        {
            // ARM is turned off before anything else so capture is not running while the session
            // is deleted or closed.
            DisableARM();

            if (StateModel.Instance.Workspace.ActiveSession != null)
            {
                ISession activeSession = StateModel.Instance.Workspace.ActiveSession;
                if (activeSession.Takes != null)
                {
                    // A session with no takes is deleted with no question asked and the screen
                    // does not fade out; a session with takes ends only after OK in the dialog.
                    if (activeSession.Takes.Count <= 0)
                    {
                        DataModel.Instance.Persistence.Database.Repository.DeleteSession(activeSession);
                    }
                    else
                    {
                        var res = EndSessionDialog.ShowEndSessionDialog(ownerWindow);

                        if (res == MessageBoxResult.OK)
                        {
                            EndSession();
                        }
                    }
                }

            }
            else
            {
                EndSession();
            }

        }

        private void EndSession()
        {
            try
            {
                // The target tab is kept before the fade starts; FadeOutCompleted switches to it
                // once the animation is done.
                _nextTab = ownerWindow.MenuScreenTab;

                if (m_AnalysisView.ARMControl.ARMToggleButton.IsChecked.Value)
                    DisableARM();

                // Both slots are closed and cleared so the next session starts with no take open.
                if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null)
                {
                    StateModel.Instance.Workspace.CloseTake(StateModel.Instance.Workspace.ActivePlaybackTakeA);
                    StateModel.Instance.Workspace.ActivePlaybackTakeA = null;
                }
                if (StateModel.Instance.Workspace.ActivePlaybackTakeB != null)
                {
                    StateModel.Instance.Workspace.CloseTake(StateModel.Instance.Workspace.ActivePlaybackTakeB);
                    StateModel.Instance.Workspace.ActivePlaybackTakeB = null;
                }

                // Clears the stack after a session is ended.
                m_AnalysisView.StackUserControl.ClearStack();

                // Save settings
                SettingsModel.Instance.Save();

                // Settings and pending database changes are saved before the fade, so leaving the
                // screen follows a finished save.
                TelnoRenSystem.Instance.Model.Data.Persistence.Database.Repository.FlushScope();
                FadeOut();
            }
            catch (Exception ex)
            {
                // A failed save still disarms and fades out, so the user can leave the screen
                // after seeing the error.
                ErrorBox.Show("Error saving the session to database. The changes will most likely not be saved.\n\nReason: " + ex.Message);
                DisableARM();
                FadeOut();
            }
        }
        #endregion Session Tab Functions

        #region GUI/System State Code

        /// <summary>
        /// Eventhandler for ARM button click (the eye button)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ArmButton_Click(object sender, RoutedEventArgs e)
        {
            //check if Free trial has exceeded number of swings in library allowed.
            //swings imported are captured this is to limit 
            if ( StateModel.Instance.Workspace.ActiveLicense.LicenseInformation.Type == LicenseType.Evaluation)
            {
                var repository = TelnoRenSystem.Instance.Model.Data.Persistence.Database.Repository;
                var count = repository.DatabaseTakesCount();
                // In the evaluation license, arming is refused once the database holds
                // MAXSWINGSINLIBRARY takes or more. For example, with a limit of 10 and 10 stored
                // takes, the button is switched back off and capture never starts.
                if (count >= StateModel.Instance.Workspace.MAXSWINGSINLIBRARY)
                {
                    MessageDialog.ShowErrorDialog("License error", "You have exceeded the number of swings allowed in the database for this evaluation version. Please upgrade TelnoRen or delete swings to record new swings.");
                    DisableARM();
                    return;
                }
            }

            ToggleButton tb = sender as ToggleButton;
            // A null IsChecked means the indeterminate state; in that case nothing happens.
            if (tb != null && tb.IsChecked != null)
            {
                if (tb.IsChecked.Value)
                {
                    // EnableARM returns false when no camera is enabled or the setup throws, and
                    // the toggle goes back to unchecked so it matches the state that was not
                    // entered.
                    tb.IsChecked = EnableARM();
                }
                else // Disable if button change state
                {
                    DisableARM();
                }
            }
        }

        /// <summary>
        /// Shows the hand cursor while dragging.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            Mouse.SetCursor(Cursors.Hand);

            // We want to use our cursor not the defualt one.
            e.UseDefaultCursors = false;

            // We don't want anyone to get confused but nothing should have time to pick up the event.
            e.Handled = true;
        }

        /// <summary>
        /// Given feedback based on query results.
        /// </summary>
        private void DragScope_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (this.dragHasLeftScope)
            {
                // Once DragLeave has flagged the pointer as outside the scope, the next query
                // cancels the whole drag, so a take cannot be dropped outside the main window.
                e.Action = DragAction.Cancel;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Effectively scopes the drag source. Only elements selected
        /// and are inside the drag source control range.
        /// 
        /// If the mouse pointer is not within the drag source control range,
        /// then the drag is cancelled.
        /// </summary>
        private void DragScope_DragLeave(object sender, DragEventArgs e)
        {
            // Only interested in cases where the drop originated from our window.
            if (e.OriginalSource == this.DragScope)
            {
                // The leave check reacts only to events raised by the scope element itself;
                // leaving a child element does not end the drag.
                Point p = e.GetPosition(this.DragScope);

                // If the drag is out of the window, then the drag has left scope.
                Rect r = VisualTreeHelper.GetContentBounds(this.DragScope);
                // GetContentBounds is in the scope's own coordinates, the same ones the point was
                // taken in, so a point outside that rectangle means the pointer is outside the
                // scope.
                if (!r.Contains(p))
                {
                    this.dragHasLeftScope = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Move adorner to the dragging location.
        /// </summary>
        /// <param name="sender">Window sender event</param>
        /// <param name="args">DragEventArgs</param>
        private void Window_DragOver(object sender, DragEventArgs args)
        {
            if (this.adorner != null)
            {
                // Set the position of the draged adorner to be in the location of the mouse cursor.
                this.adorner.LeftOffset = args.GetPosition(this.DragScope).X;
                this.adorner.TopOffset = args.GetPosition(this.DragScope).Y;
            }
        }
        #endregion GUI/System State Code

        #region Auto Arm Search Lock

        /// <summary>
        /// Load plays the fade-in, picks the first tab, loads both video controllers and starts
        /// playback in single swing mode.
        /// </summary>
        public void ExplicitLoad()
        {
            FindAndPlayStoryboard(m_AnalysisView, "FadeIn");

            // Default to the one swing tab
            m_AnalysisView.AnalysisTab.SelectedIndex = 0;

            videoPlaybackController.Load();
            videoCaptureController.Load();

            videoPlaybackController.Activate(ViewMode.SingleSwing);
        }

        public void ExplicitUnload()
        {
            // Inform system of the state we are moving into
            StateModel.Instance.Workspace.SystemState = SystemStateEnum.Session;

            // Pull down the event handlers (clears live-wires)
            videoPlaybackController.Unload();
            videoCaptureController.Unload();

            // Clear all video window drawing tools
            videoWindowController.ClearAllDrawing();

            // Clear databoxes
            foreach (var db in m_AnalysisView.SingleSwingView.SwingDataGroupBoxControl.SwingDataUniformGrid.Children)
            {
                // The Reset call runs only for boxes that have content; a child that is not a
                // DataBoxControl would throw here.
                if ((db as DataBoxControl).BoxContent != null)
                    (db as DataBoxControl).BoxContent.Reset();
            }

            foreach (var db in m_AnalysisView.TwoSwingView.DataBoxesA.Children)
            {
                if ((db as DataBoxControl).BoxContent != null)
                    (db as DataBoxControl).BoxContent.Reset();
            }

            foreach (var db in m_AnalysisView.TwoSwingView.DataBoxesB.Children)
            {
                if ((db as DataBoxControl).BoxContent != null)
                    (db as DataBoxControl).BoxContent.Reset();
            }

            // Clear items in the stack deck
            StateModel.Instance.Workspace.StackTakes.Clear();

            // Clear the swing counter
            StateModel.Instance.Workspace.TouchedTakesInSession.Clear();

            // Remove reference to the current session
            StateModel.Instance.Workspace.ActiveSession = null;
        }

        /// <summary>
        /// Enables the autosearch mode in the system.
        /// Handles exception if driver can't generate FPS keys. Returns a boolean if the method succeded or not.
        /// </summary>        
        private bool EnableARM()
        {
            WorkState work;

            try
            {
                work = StateModel.Instance.Workspace;

                // Validate that the user enabled cameras for video recording
                if (SettingsModel.Instance.Hardware.EnabledVideoSources.Count == 0)
                {
                    MessageDialog.ShowWarningDialog(ownerWindow, "Camera configuration",
                            "No camera connected or enabled.\nIf you want to record video, please connect one or more cameras and go to 'Main Menu' > 'Settings' > 'Cameras' to configure and enable them.");
                    return false;
                }

                // Deactivate event handlers for playback mode
                if (StateModel.Instance.Workspace.SystemState == SystemStateEnum.Recorded)
                    videoPlaybackController.Deactivate();

                // Rewind playback to position 0
                videoPlaybackController.Position = TimeSpan.Zero;

                // Activate event handlers for capture mode
                videoCaptureController.Activate(StateModel.Instance.Workspace.CurrentViewMode);

                // Clear any draggings within the video controls
                videoWindowController.ClearAllDrawing();

                // If the user is using the pan tool, we must retain this behaviour in real-time mode
                if (m_AnalysisView.ToolsGroupBoxControl.HandButton.IsChecked.Value)
                    videoWindowController.DrawingTool = DrawingController.Tool.Panning;

                // Automatically toggle the ARM button on
                if (m_AnalysisView.ARMControl.ARMToggleButton.IsChecked.Value == false)
                {
                    m_AnalysisView.ARMControl.ARMToggleButton.IsChecked = true;
                }

                // Change system state to armed
                work.SystemState = SystemStateEnum.Armed;

                // Reset single swing view and two swing view activetake labels
                m_AnalysisView.SingleSwingView.ViewportControl.ActiveTakeLabel.Content = String.Empty;
                m_AnalysisView.TwoSwingView.ViewportControlA.ActiveTakeLabel.Content = String.Empty;

                m_AnalysisView.SingleSwingView.ViewportControl.CaptureEnableDisableViewportButtons();
                m_AnalysisView.TwoSwingView.ViewportControlA.CaptureEnableDisableViewportButtons();

                // Also disable the rating stackpanels
                DisableRatingButtons();

                return true;
            }
            catch (Exception ex)
            {
                // Whatever the exception, the user sees the same message about duplicate camera
                // names; the exception text goes only to the debug log.
                var msg = "Error enabling auto capture mode.\n" +
                        "Video cameras connected to the system can not have the same name. Please go 'Main Menu' > 'Settings' > 'Cameras' and make sure that all cameras have different names.";
                Log.Debug(msg + ex);
                ErrorBox.Show(msg);
                // Just disable the mode with a nice message box.
                DisableARM();
            }
            return false;
        }

        /// <summary>
        /// Disables autosearch based on the premise that capture controller was activated first.
        /// </summary>
        private void DisableARM()
        {
            // Disable event handlers for screen captures
            this.videoWindowController.ClearAllDrawing();
            this.videoCaptureController.Deactivate();

            // Playback is reactivated for the current view mode even when no take is open; the
            // state set at the end then tells the two cases apart.
            this.videoPlaybackController.Activate(StateModel.Instance.Workspace.CurrentViewMode);

            // Re-enable the Like/Dislike Stackpanels
            if (StateModel.Instance.Workspace.ActivePlaybackTakeA != null)
            {
                m_AnalysisView.SingleSwingView.ViewportControl.RatingControl.EnableRating();
                m_AnalysisView.TwoSwingView.ViewportControlA.RatingControl.EnableRating();
                m_AnalysisView.SingleSwingView.ViewportControl.PlaybackEnableDisableViewportButtons(StateModel.Instance.Workspace.ActivePlaybackTakeA);
                m_AnalysisView.TwoSwingView.ViewportControlA.PlaybackEnableDisableViewportButtons(StateModel.Instance.Workspace.ActivePlaybackTakeA);

                // A take in slot A is shown in both the single swing viewport and viewport A of
                // the two swing view, because the two share slot A.
                m_AnalysisView.SingleSwingView.ViewportControl.ActiveTakeLabel.Content = StateModel.Instance.Workspace.ActivePlaybackTakeA.Session.Student.FullName;
                m_AnalysisView.TwoSwingView.ViewportControlA.ActiveTakeLabel.Content = StateModel.Instance.Workspace.ActivePlaybackTakeA.Session.Student.FullName;
            }
            if (StateModel.Instance.Workspace.ActivePlaybackTakeB != null)
            {
                m_AnalysisView.TwoSwingView.ViewportControlB.RatingControl.EnableRating();
                m_AnalysisView.TwoSwingView.ViewportControlB.PlaybackEnableDisableViewportButtons(StateModel.Instance.Workspace.ActivePlaybackTakeB);
            }

            // Automatically toggle the ARM button off
            if (m_AnalysisView.ARMControl.ARMToggleButton.IsChecked.Value)
            {
                m_AnalysisView.ARMControl.ARMToggleButton.IsChecked = false;
            }

            // Change system state the right state. (recorded, or idle)
            var work = StateModel.Instance.Workspace;
            // Disarming leads to Idle when neither slot holds a take and to Recorded otherwise, so
            // the system never stays in Armed.
            if (work.ActivePlaybackTakeA == null && work.ActivePlaybackTakeB == null)
            {
                work.SystemState = SystemStateEnum.Idle;
            }
            else
            {
                work.SystemState = SystemStateEnum.Recorded;
            }

            // Reset manual record button
            m_AnalysisView.ARMControl.ManualRecordToggleButton.IsEnabled = false;
        }

        /// <summary>
        /// Removes the take from the stack.
        /// </summary>
        public void RemoveItemFromStack(Take take)
        {
            StateModel.Instance.Workspace.StackTakes.Remove(take);
        }

        /// <summary>
        /// Prepares scope, raw input information and adorner for dragging
        /// </summary>
        /// <param name="e">raw input args</param>
        /// <param name="sender">audit info</param>
        public void StartDragInProcAdorner(MouseEventArgs e, UIElement sender)
        {
            #region Code Docs
            // Find the drag source and cache it.
            this.DragScope = Application.Current.MainWindow.Content as FrameworkElement;

            // The drop target must accept drops while the drag runs; the previous AllowDrop value
            // is captured here so it can be put back once DoDragDrop returns.
            bool defaultAllowDrop = this.DragScope.AllowDrop;
            this.DragScope.AllowDrop = true;

            // Assign event handlers.
            GiveFeedbackEventHandler giveFeedbackEventHandler = new GiveFeedbackEventHandler(this.DragSource_GiveFeedback);
            sender.GiveFeedback += giveFeedbackEventHandler;

            DragEventHandler pdragOverEventHandler = new DragEventHandler(this.Window_DragOver);
            this.DragScope.PreviewDragOver += pdragOverEventHandler;

            DragEventHandler dragLeaveEventHandler = new DragEventHandler(this.DragScope_DragLeave);
            this.DragScope.DragLeave += dragLeaveEventHandler;

            QueryContinueDragEventHandler queryContinueDragEventHandler = new QueryContinueDragEventHandler(this.DragScope_QueryContinueDrag);
            this.DragScope.QueryContinueDrag += queryContinueDragEventHandler;

            // Adorn the dragged element within the drag scope.
            this.adorner = new DragAdorner(this.DragScope, sender, true, 0.85);

            // add the adorner to the adornerlayer, enabling it
            if (this.adorner != null)
            {
                this.layer = AdornerLayer.GetAdornerLayer(this.DragScope);
                this.layer.Add(this.adorner);
            }

            // Initialise drag after setup.
            this.dragHasLeftScope = false;

            // Only do the actual drag and drop if we're from the video listbox
            if (sender is Grid && m_AnalysisView.VideoListBox.SelectedItem != null)
            {
                // DragDrop.DoDragDrop blocks until the drop completes or is cancelled, so every
                // cleanup step below runs only after the drag has ended.
                DataObject data = new DataObject(m_AnalysisView.VideoListBox.SelectedItem);
                DragDrop.DoDragDrop(m_AnalysisView.VideoListBox, data, DragDropEffects.Move);
            }

            // Or from the stack listbox
            if (m_AnalysisView.StackUserControl.StackListBox.SelectedItem != null)
            {
                // The stack listbox holds TakeVM wrappers, so the Take is unwrapped here; the drop
                // handlers look for a Take and ignore any other data type.
                DataObject data = new DataObject(((TelnoRen.ViewModel.General.TakeVM)(m_AnalysisView.StackUserControl.StackListBox.SelectedItem)).Take);
                DragDrop.DoDragDrop(m_AnalysisView.StackUserControl.StackListBox, data, DragDropEffects.Move);
            }

            // After drag and drop, disable everything and clean up.
            this.DragScope.AllowDrop = defaultAllowDrop;

            // Release the adorner from being visual within the adorner layer.
            if (AdornerLayer.GetAdornerLayer(this.DragScope) != null && (this.adorner != null))
            {
                // The layer is fetched again instead of reusing the cached field, and the adorner
                // is removed only when both the layer and the adorner exist.
                AdornerLayer.GetAdornerLayer(this.DragScope).Remove(this.adorner);
            }

            this.adorner = null;

            // Revert the things set by implicit initalization 
            sender.GiveFeedback -= giveFeedbackEventHandler;
            this.DragScope.DragLeave -= dragLeaveEventHandler;
            this.DragScope.QueryContinueDrag -= queryContinueDragEventHandler;
            this.DragScope.PreviewDragOver -= pdragOverEventHandler;
            #endregion
        }
        #endregion Auto Arm Search Lock

        #region Behaviors

        /// <summary>
        /// Animations helper class.
        /// 
        /// Finds and plays storyboards.
        /// 
        /// Lookup Convention.
        /// Finds and invokes animations located in by using the fw element instance
        /// as the resource lookup. Each call must provide the xml name of the storyboard.
        /// </summary>
        private void FindAndPlayStoryboard(FrameworkElement element, string resource)
        {
            // FindResource throws when the key is missing; only a resource that is not a
            // Storyboard is skipped without a sound.
            Storyboard fadeIn = element.FindResource(resource) as Storyboard;

            if (fadeIn != null)
                fadeIn.Begin(element);
        }

        /// <summary>
        /// Plays the fade out animation as teh contents of the site loose visibility.
        /// </summary>
        private void FadeOut()
        {
            // Double cast/convert the storyboard out of the resource lookup.
            // With a fallback to prevent.
            Storyboard fadeOutStoryboard = this.m_AnalysisView.FindResource("FadeOut")
                                             as Storyboard;

            if (fadeOutStoryboard != null)
            {
                // Completed is subscribed on each call, so every fade-out adds one more handler to
                // the shared storyboard.
                fadeOutStoryboard.Completed += this.FadeOutCompleted;

                fadeOutStoryboard.Begin(this.m_AnalysisView);
            }
        }
        #endregion Behaviors


        #endregion Private Methods
    }
}
