/*
 * Hosts two swings side by side, each with its own video view and pair of data boxes. Databox1 and
 * Databox2 belong to viewport one and follow playback take A; Databox3 and Databox4 belong to
 * viewport two and follow take B. On construction and on every workspace system state change,
 * UpdateDataBoxLayout sets each pair's contents and selectable types from the state and from the
 * take's force plate and launch monitor data. When a user picks a type, each pair keeps its own
 * contents unique through DataBoxHelper. The video methods forward window sets to VideoViewA and
 * VideoViewB, and a small class pairing a video source with its display element is declared
 * alongside.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TelnoRen.Present.GUI.UserControls.DataBoxes;
using TelnoRen.Present.GUI.Converters;
using TelnoRen.Present.Report.Common.Reports;
using TelnoRen.Logic.Annotation;
using TelnoRen.Utilities;
using TelnoRen.Collect.Video;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.Lesson;
using TelnoRen.ViewModel.Strings;
using TelnoRen.Model.Interfaces;
using TelnoRen.Logic.SwingSequencer;
using TelnoRen.Present.Strings.Keystrings;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Logic;
using TelnoRen.Video.Interfaces;
using System.ComponentModel;
using TelnoRen.Model.System;

namespace TelnoRen.Present.GUI.UserControls
{
    /// <summary>
    /// Plain holder that pairs one video source with the element that displays it; both properties
    /// can be set freely.
    /// </summary>
    public class MultiVideoWindowEntryVM
    {
        public TelnoRen.Video.Common.VideoSource VideoSource { get; set; }

        public FrameworkElement VideoImage { get; set; }
    }
}

namespace TelnoRen.Present.GUI.UserControls.Views
{
    /// <summary>
    /// Interaction logic for TwoSwingView.xaml
    /// </summary>
    public partial class TwoSwingView : UserControl
    {
        /// <summary>
        /// Available databoxes (for combo box)
        /// </summary>
        private ObservableCollection<DataBoxType> dataBoxTypes = new ObservableCollection<DataBoxType>();
        /// <summary>
        /// Holds every DataBoxType value, added once in the constructor in the order Enum.GetValues
        /// returns.
        /// </summary>
        public ObservableCollection<DataBoxType> DataBoxTypes
        {
            get { return dataBoxTypes; }
            set { dataBoxTypes = value; }
        }

        /// <summary>
        /// Pair A holds Databox1 and Databox2, and pair B holds Databox3 and Databox4. Each pair is
        /// its own uniqueness group, so the same type can show in both pairs, as COG does in
        /// Playback with a force plate.
        /// </summary>
        private DataBoxControl[] _dataBoxControlsA;
        private DataBoxControl[] _dataBoxControlsB;

        public TwoSwingView()
        {
            InitializeComponent();
            // In a designer, no boxes are wired, no state listener is added and no layout is
            // applied.
            if (InDesignMode) return;

            // for the combo box
            foreach (var item in Enum.GetValues(typeof(DataBoxType)))
            {
                dataBoxTypes.Add((DataBoxType)item);
            }

            _dataBoxControlsA = new[] { Databox1, Databox2 };
            _dataBoxControlsB = new[] { Databox3, Databox4 };
            foreach (var dataBoxControl in _dataBoxControlsA)
            {
                dataBoxControl.RequestsContent += DataBoxRequestsContentA;
            }
            foreach (var dataBoxControl in _dataBoxControlsB)
            {
                dataBoxControl.RequestsContent += DataBoxRequestsContentB;
            }
            // listen to model changes
            StateModel.Instance.Workspace.SystemStateChanged += WorkspaceSystemStateChanged;
            // Applies a layout for the state at construction time, since the listener only reacts
            // to later changes.
            UpdateDataBoxLayout();
        }

        private static bool InDesignMode
        {
            get
            {
                return (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata.DefaultValue;
            }
        }

        /// <summary>
        /// The group is picked from the requesting box's ViewPort, not from which pair raised the
        /// event. ViewPort.One resolves against pair A, ViewPort.Two against pair B, and any other
        /// value throws NotImplementedException.
        /// </summary>
        private void DataBoxRequestsContentA(DataBoxControl requestorDBC, DataBoxType requestedType)
        {
            if (requestorDBC.ViewPort == ViewPort.One)
            {
                DataBoxHelper.AssignUniqueContent(requestorDBC, _dataBoxControlsA, requestedType);
            }
            else if (requestorDBC.ViewPort == ViewPort.Two)
            {
                DataBoxHelper.AssignUniqueContent(requestorDBC, _dataBoxControlsB, requestedType);
            }
            else
            {
                throw new NotImplementedException("Viewport " + requestorDBC.ViewPort + " not implemented.");
            }
        }

        /// <summary>
        /// Pair B's boxes always resolve against pair B, whatever their ViewPort.
        /// </summary>
        private void DataBoxRequestsContentB(DataBoxControl requestorDBC, DataBoxType requestedType)
        {
            DataBoxHelper.AssignUniqueContent(requestorDBC, _dataBoxControlsB, requestedType);
        }

        /// <summary>
        /// If the state event is raised off the UI thread, the same handler is queued on the
        /// control's dispatcher with BeginInvoke and runs later on the UI thread, where it lays out
        /// both viewports.
        /// </summary>
        private void WorkspaceSystemStateChanged(SystemStateEnum currentState, SystemStateEnum previousState)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.WorkspaceSystemStateChanged(currentState, previousState);
                }));
                return;
            }
            UpdateDataBoxLayout();
        }

        /// <summary>
        /// Sets the specified databoxes to the specific type
        /// a and b are set uniquely (i.e. asking a to be like b will not happen)
        /// </summary>
        private void SetDataBoxContents(DataBoxType box1Type, DataBoxType box2Type, ViewMode viewMode, ViewPort viewport)
        {
            // Raw force plate and raw Tactilus types become Empty while raw data boxes are
            // disabled; for example, Arm on viewport one asks for (COG, RawForceplate) and shows
            // (COG, Empty).
            if (!SettingsModel.Instance.General.EnableRawDataboxes)
            {
                if (box1Type == DataBoxType.RawForceplate || box1Type == DataBoxType.RawTactilus) box1Type = DataBoxType.Empty;
                if (box2Type == DataBoxType.RawForceplate || box2Type == DataBoxType.RawTactilus) box2Type = DataBoxType.Empty;
            }
            
            // ensure the databox is unique
            box1Type = DataBoxFactory.EnsureUniqueDataBox(box1Type, new[] { box2Type });
            // Only box1Type is adjusted, so the second box always keeps its type when the two
            // clash. The viewport picks the target pair: ViewPort.One fills Databox1 and Databox2,
            // ViewPort.Two fills Databox3 and Databox4, and any other viewport sets nothing.
            if (viewport == ViewPort.One)
            {
                Databox1.SetContent(box1Type, viewMode, viewport);
                Databox2.SetContent(box2Type, viewMode, viewport);
            }
            else if (viewport == ViewPort.Two)
            {
                Databox3.SetContent(box1Type, viewMode, viewport);
                Databox4.SetContent(box2Type, viewMode, viewport);
            }
        }

        /// <summary>
        /// Gives both boxes of the chosen pair the same selectable types, editing the passed list
        /// in place when raw types are removed; a port other than One or Two changes no box.
        /// </summary>
        private void SetDataBoxLists(List<DataBoxType> boxTypes, ViewPort port)
        {
            if (!SettingsModel.Instance.General.EnableRawDataboxes)
            {
                boxTypes.Remove(DataBoxType.RawForceplate);
                boxTypes.Remove(DataBoxType.RawTactilus);
            }

            if (port == ViewPort.One)
            {
                Databox1.SetDataboxList(boxTypes);
                Databox2.SetDataboxList(boxTypes);
            }
            else if (port == ViewPort.Two)
            {
                Databox3.SetDataboxList(boxTypes);
                Databox4.SetDataboxList(boxTypes);
            }
        }

        /// <summary>
        /// Updates the contents of the databoxes to
        /// correspond with the actual take
        /// </summary>
        public void UpdateDataBoxLayout()
        {
            // Viewport one is laid out before viewport two, each from its own take.
            UpdateDataBoxLayout(ViewPort.One);
            UpdateDataBoxLayout(ViewPort.Two);
        }

        /// <summary>
        /// Uses take B for ViewPort.Two and take A for any other port. Only Consider, Playback and
        /// Arm have their own cases, so Analyze falls to the default and empties the pair.
        /// </summary>
        public void UpdateDataBoxLayout(ViewPort port)
        {
            ITake take;
            if (port == ViewPort.Two)
            {
                take = StateModel.Instance.Workspace.ActivePlaybackTakeB;
            }
            else
            {
                take = StateModel.Instance.Workspace.ActivePlaybackTakeA;
            }

            switch (StateModel.Instance.Workspace.SystemState)
            {
                case SystemStateEnum.Consider:
                    SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, ViewMode.TwoSwing, port);
                    SetDataBoxLists(new List<DataBoxType>(), port);
                    break;
                case SystemStateEnum.Playback:
                    if (take == null)
                    {
                        SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, ViewMode.TwoSwing, port);
                        SetDataBoxLists(new List<DataBoxType>(), port);
                        break;
                    }
                    // The force plate is checked first and the pressure pad is never examined.
                    // Force plate with launch monitor gets the DataBoxesPlayFPLM list but still
                    // shows COG and RotationalForce. Launch monitor alone shows Launchmonitor and
                    // SwingDynamics, and neither shows SwingDynamics and Comments.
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
                        SetDataBoxContents(DataBoxType.COG, DataBoxType.RotationalForce, ViewMode.TwoSwing, port);
                    }
                    else if (take.Data.LaunchMonitor != null)
                    {
                        SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayLM, port);
                        SetDataBoxContents(DataBoxType.Launchmonitor, DataBoxType.SwingDynamics, ViewMode.TwoSwing, port);
                    }
                    else
                    {
                        SetDataBoxLists(DataBoxTypeLists.DataBoxesPlay, port);
                        SetDataBoxContents(DataBoxType.SwingDynamics, DataBoxType.Comments, ViewMode.TwoSwing, port);
                    }
                    break;
                // In Arm, only viewport one can show data, and only when the force plate is
                // enabled in the hardware settings; viewport two always gets an empty list and
                // empty boxes.
                case SystemStateEnum.Arm:
                    if (port == ViewPort.One)
                    {
                        if (SystemModel.Instance.Settings.Hardware.ForcePlate.IsEnabled)
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesArmFP, port);
                            SetDataBoxContents(DataBoxType.COG, DataBoxType.RawForceplate, ViewMode.TwoSwing, port);
                        }
                        else
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesArm, port);
                            SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, ViewMode.TwoSwing, port);
                        }

                    }
                    else if (port == ViewPort.Two)
                    {
                        SetDataBoxLists(new List<DataBoxType>(), port);
                        SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, ViewMode.TwoSwing, port);
                    }
                    break;
                default:
                    SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, ViewMode.TwoSwing, port);
                    SetDataBoxLists(new List<DataBoxType>(), port);
                    break;
            }

        }

        /// <summary>
        /// Hands the map of video sources to elements to viewport one's video view, with false as
        /// the second argument; SetVideoWindowsB does the same for viewport two.
        /// </summary>
        public void SetVideoWindowsA(Dictionary<IVideoSource, FrameworkElement> x)
        {
            VideoViewA.VideoWindows.SetVideoWindows(x, false);
        }

        public void SetVideoWindowsB(Dictionary<IVideoSource, FrameworkElement> x)
        {
            VideoViewB.VideoWindows.SetVideoWindows(x, false);
        }

        /// <summary>
        /// Clears the video windows of viewport one (or viewport two, below), passing resetPanning
        /// straight through.
        /// </summary>
        public void ClearVideoWindowsA(bool resetPanning)
        {
            VideoViewA.VideoWindows.ClearVideoWindows(resetPanning);
        }

        public void ClearVideoWindowsB(bool resetPanning)
        {
            VideoViewB.VideoWindows.ClearVideoWindows(resetPanning);
        }
    }
}
