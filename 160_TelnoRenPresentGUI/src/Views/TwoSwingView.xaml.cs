/*
 * Drives a side-by-side view with two ports, A and B, each pairing a video control, a viewport
 * button bar and two data boxes (Databox1 and Databox2 for A, Databox3 and Databox4 for B). On
 * construction and on each workspace system-state change, UpdateDataBoxLayout decides, per port,
 * which data box types can be picked and which two are shown, based on the state, the active
 * playback take and the hardware settings. SetDataBoxLists and SetDataBoxContents apply those
 * choices, and drop the raw types when the general setting disables them. The viewport buttons and
 * the CurrentViewA and CurrentViewB properties keep the checked button and the video layout in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.State;
using TelnoRen.Model.System;
using TelnoRen.Present.GUI.UserControls;
using TelnoRen.Present.GUI.UserControls.DataBoxes;

namespace TelnoRen.Present.GUI.Views
{
    public partial class TwoSwingView
    {
        /// <summary>
        /// Holds every DataBoxType value, filled once by the constructor; it is separate from the
        /// per-box lists that UpdateDataBoxLayout sets.
        /// </summary>
        private ObservableCollection<DataBoxType> dataBoxTypes = new ObservableCollection<DataBoxType>();

        /// <summary>
        /// Assigning a new collection replaces the reference outright, so the values the
        /// constructor added stay only in the old one.
        /// </summary>
        public ObservableCollection<DataBoxType> DataBoxTypes
        {
            get { return dataBoxTypes; }
            set { dataBoxTypes = value; }
        }

        /// <summary>
        /// InitializeComponent must come first, because the named child controls used below are
        /// assigned only while the markup loads.
        /// </summary>
        public TwoSwingView()
        {
            InitializeComponent();

            foreach (object type in Enum.GetValues(typeof(DataBoxType)))
            {
                dataBoxTypes.Add((DataBoxType)type);
            }

            // All four buttons of a port share one handler, which tells them apart by comparing
            // the sender with each button.
            ViewportControlA.SingleViewButton.Click += viewButtonA_Click;
            ViewportControlA.DualViewButton.Click += viewButtonA_Click;
            ViewportControlA.TripleViewButton.Click += viewButtonA_Click;
            ViewportControlA.QuadViewButton.Click += viewButtonA_Click;
            ViewportControlB.SingleViewButton.Click += viewButtonB_Click;
            ViewportControlB.DualViewButton.Click += viewButtonB_Click;
            ViewportControlB.TripleViewButton.Click += viewButtonB_Click;
            ViewportControlB.QuadViewButton.Click += viewButtonB_Click;
            // Only port B's label is set here; port A keeps whatever its markup gives.
            ViewportControlB.ViewportLabel.Content = "B";

            // Going through the setters checks the Single button and sets the video layout
            // together, so both ports start in single view.
            CurrentViewA = View.Single;
            CurrentViewB = View.Single;

            // After subscribing, one direct layout pass fits the boxes to the current state
            // without waiting for a change event.
            StateModel.Instance.Workspace.SystemStateChanged += Workspace_SystemStateChanged;
            UpdateDataBoxLayout();
        }

        /// <summary>
        /// Both ports are laid out again from the state read off the workspace; neither argument is
        /// used.
        /// </summary>
        private void Workspace_SystemStateChanged(SystemStateEnum currentState, SystemStateEnum previousState)
        {
            UpdateDataBoxLayout();
        }

        /// <summary>
        /// Fills the two boxes of one port: A goes to Databox1 and Databox2, B goes to Databox3 and
        /// Databox4, and any other port value changes nothing. Each box gets a fresh DataBoxFactory
        /// instance for its type. When raw data boxes are disabled, either raw type is first
        /// swapped for Empty. For example, the Armed request for COG plus RawForceplate then shows
        /// COG and an empty second box.
        /// </summary>
        private void SetDataBoxContents(DataBoxType box1Content, DataBoxType box2Content, ViewMode mode, ViewPort port)
        {
            if (!SettingsModel.Instance.General.EnableRawDataboxes)
            {
                if (box1Content == DataBoxType.RawForceplate || box1Content == DataBoxType.RawTactilus)
                {
                    box1Content = DataBoxType.Empty;
                }
                if (box2Content == DataBoxType.RawForceplate || box2Content == DataBoxType.RawTactilus)
                {
                    box2Content = DataBoxType.Empty;
                }
            }

            if (port == ViewPort.A)
            {
                Databox1.SetContent(DataBoxFactory.CreateDataBox(box1Content), mode, port);
                Databox2.SetContent(DataBoxFactory.CreateDataBox(box2Content), mode, port);
            }
            else if (port == ViewPort.B)
            {
                Databox3.SetContent(DataBoxFactory.CreateDataBox(box1Content), mode, port);
                Databox4.SetContent(DataBoxFactory.CreateDataBox(box2Content), mode, port);
            }
        }

        /// <summary>
        /// Sets the selectable types for one port's two boxes, and both boxes get the same list
        /// object. When raw boxes are disabled, the raw types are removed from the caller's list in
        /// place rather than from a copy. List.Remove drops only the first match of each type.
        /// </summary>
        private void SetDataBoxLists(List<DataBoxType> boxTypes, ViewPort port)
        {
            if (!SettingsModel.Instance.General.EnableRawDataboxes)
            {
                boxTypes.Remove(DataBoxType.RawForceplate);
                boxTypes.Remove(DataBoxType.RawTactilus);
            }

            if (port == ViewPort.A)
            {
                Databox1.SetDataboxList(boxTypes);
                Databox2.SetDataboxList(boxTypes);
            }
            else if (port == ViewPort.B)
            {
                Databox3.SetDataboxList(boxTypes);
                Databox4.SetDataboxList(boxTypes);
            }
        }

        /// <summary>
        /// Refreshes port A and then port B from the current workspace state.
        /// </summary>
        public void UpdateDataBoxLayout()
        {
            UpdateDataBoxLayout(ViewPort.A);
            UpdateDataBoxLayout(ViewPort.B);
        }

        /// <summary>
        /// Chooses the selectable types and the two shown types for one port. Port B reads
        /// ActivePlaybackTakeB, and any other port reads take A.
        /// </summary>
        private void UpdateDataBoxLayout(ViewPort port)
        {
            Take take;
            if (port == ViewPort.B)
            {
                take = StateModel.Instance.Workspace.ActivePlaybackTakeB;
            }
            else
            {
                take = StateModel.Instance.Workspace.ActivePlaybackTakeA;
            }

            // Any state other than Idle, Playback or Armed falls to the default branch, which,
            // like Idle, leaves both boxes empty with nothing to pick.
            switch (StateModel.Instance.Workspace.SystemState)
            {
                case SystemStateEnum.Idle:
                    SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, ViewMode.Normal, port);
                    SetDataBoxLists(new List<DataBoxType>(), port);
                    break;

                case SystemStateEnum.Playback:
                    // Playback with no active take for this port is handled the same as Idle.
                    if (take == null)
                    {
                        SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, ViewMode.Normal, port);
                        SetDataBoxLists(new List<DataBoxType>(), port);
                        break;
                    }
                    // Force plate data takes precedence. A take with force plate and launch
                    // monitor data gets DataBoxesPlayFPLM, a take with force plate data only gets
                    // DataBoxesPlayFP, and in either case the boxes show COG and RotationalForce.
                    if (take.Data.ForcePlate != null)
                    {
                        if (take.Data.LaunchMonitor != null)
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayFPLM, port);
                        }
                        else
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayFP, port);
                        }
                        SetDataBoxContents(DataBoxType.COG, DataBoxType.RotationalForce, ViewMode.Normal, port);
                        break;
                    }
                    // Without force plate data, the launch monitor decides between DataBoxesPlayLM
                    // and DataBoxesPlay, and the boxes show SwingDynamics and Comments.
                    if (take.Data.LaunchMonitor != null)
                    {
                        SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayLM, port);
                    }
                    else
                    {
                        SetDataBoxLists(DataBoxTypeLists.DataBoxesPlay, port);
                    }
                    SetDataBoxContents(DataBoxType.SwingDynamics, DataBoxType.Comments, ViewMode.Normal, port);
                    break;

                // When armed, the take is ignored. Only port A gets choices, and they depend on
                // whether the force plate hardware is enabled; port B is emptied.
                case SystemStateEnum.Armed:
                    if (port == ViewPort.A)
                    {
                        if (SystemModel.Instance.Settings.Hardware.ForcePlate.IsEnabled)
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesArmFP, port);
                            SetDataBoxContents(DataBoxType.COG, DataBoxType.RawForceplate, ViewMode.Normal, port);
                        }
                        else
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesArm, port);
                            SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, ViewMode.Normal, port);
                        }
                    }
                    else if (port == ViewPort.B)
                    {
                        SetDataBoxLists(new List<DataBoxType>(), port);
                        SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, ViewMode.Normal, port);
                    }
                    break;

                default:
                    SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, ViewMode.Normal, port);
                    SetDataBoxLists(new List<DataBoxType>(), port);
                    break;
            }
        }

        public View CurrentViewA
        {
            // Reads the layout from VideoA, so it reports the video control's view even if the
            // buttons were changed elsewhere.
            get { return VideoA.CurrentView; }
            set
            {
                // All four buttons are cleared first, so for the four named views exactly one
                // stays checked; any other value leaves none checked but is still passed to
                // VideoA.
                ViewportControlA.SingleViewButton.IsChecked = false;
                ViewportControlA.DualViewButton.IsChecked = false;
                ViewportControlA.TripleViewButton.IsChecked = false;
                ViewportControlA.QuadViewButton.IsChecked = false;

                switch (value)
                {
                    case View.Single:
                        ViewportControlA.SingleViewButton.IsChecked = true;
                        break;
                    case View.Dual:
                        ViewportControlA.DualViewButton.IsChecked = true;
                        break;
                    case View.Triple:
                        ViewportControlA.TripleViewButton.IsChecked = true;
                        break;
                    case View.Quadruple:
                        ViewportControlA.QuadViewButton.IsChecked = true;
                        break;
                }

                VideoA.CurrentView = value;
            }
        }

        public View CurrentViewB
        {
            // Mirrors CurrentViewA for port B, using VideoB and ViewportControlB.
            get { return VideoB.CurrentView; }
            set
            {
                ViewportControlB.SingleViewButton.IsChecked = false;
                ViewportControlB.DualViewButton.IsChecked = false;
                ViewportControlB.TripleViewButton.IsChecked = false;
                ViewportControlB.QuadViewButton.IsChecked = false;

                switch (value)
                {
                    case View.Single:
                        ViewportControlB.SingleViewButton.IsChecked = true;
                        break;
                    case View.Dual:
                        ViewportControlB.DualViewButton.IsChecked = true;
                        break;
                    case View.Triple:
                        ViewportControlB.TripleViewButton.IsChecked = true;
                        break;
                    case View.Quadruple:
                        ViewportControlB.QuadViewButton.IsChecked = true;
                        break;
                }

                VideoB.CurrentView = value;
            }
        }

        /// <summary>
        /// Maps the clicked port A button to its view. Reassigning checks the clicked button again,
        /// so clicking the button that is already checked leaves it checked. A sender that matches
        /// none of the four does nothing.
        /// </summary>
        private void viewButtonA_Click(object sender, RoutedEventArgs e)
        {
            if (sender.Equals(ViewportControlA.SingleViewButton))
            {
                CurrentViewA = View.Single;
            }
            else if (sender.Equals(ViewportControlA.DualViewButton))
            {
                CurrentViewA = View.Dual;
            }
            else if (sender.Equals(ViewportControlA.TripleViewButton))
            {
                CurrentViewA = View.Triple;
            }
            else if (sender.Equals(ViewportControlA.QuadViewButton))
            {
                CurrentViewA = View.Quadruple;
            }
        }

        /// <summary>
        /// Port B counterpart of viewButtonA_Click, using ViewportControlB and CurrentViewB.
        /// </summary>
        private void viewButtonB_Click(object sender, RoutedEventArgs e)
        {
            if (sender.Equals(ViewportControlB.SingleViewButton))
            {
                CurrentViewB = View.Single;
            }
            else if (sender.Equals(ViewportControlB.DualViewButton))
            {
                CurrentViewB = View.Dual;
            }
            else if (sender.Equals(ViewportControlB.TripleViewButton))
            {
                CurrentViewB = View.Triple;
            }
            else if (sender.Equals(ViewportControlB.QuadViewButton))
            {
                CurrentViewB = View.Quadruple;
            }
        }

        /// <summary>
        /// Forwards the named elements to port A's video control; the B variant and the Clear
        /// methods likewise each act on one video control only.
        /// </summary>
        public void SetVideoWindowsA(Dictionary<string, FrameworkElement> windows)
        {
            VideoA.SetVideoWindows(windows);
        }

        public void SetVideoWindowsB(Dictionary<string, FrameworkElement> windows)
        {
            VideoB.SetVideoWindows(windows);
        }

        public void ClearVideoWindowsA()
        {
            VideoA.ClearVideoWindows();
        }

        public void ClearVideoWindowsB()
        {
            VideoB.ClearVideoWindows();
        }
    }
}
