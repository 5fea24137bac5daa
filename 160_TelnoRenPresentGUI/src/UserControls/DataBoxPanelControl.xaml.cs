/*
 * Chooses what four data boxes (Box1 to Box4) show, and which types each box offers, from the
 * workspace system state, the active playback take A and the program settings. UpdateDataBoxLayout
 * picks a default content set and option list for the current case, then hands them to
 * SetDataBoxContents and SetDataBoxLists. Both of those drop the raw force plate and raw Tactilus
 * types when raw data boxes are disabled. When a user picks a type in one box, that box raises
 * RequestsContent, and the panel asks DataBoxHelper to settle the choice across all four boxes.
 * Every layout set here uses single-swing mode on viewport one.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using TelnoRen.Model.Data.Reporting.ReportUtilities;
using TelnoRen.Present.Report.Common.Reports;
using TelnoRen.Present.Common.Conversion;
using TelnoRen.Model.Data;
using TelnoRen.Model.Data.StanceData;
using TelnoRen.Model.Interfaces;
using System.Windows.Threading;
using TelnoRen.Utilities;
using TelnoRen.Present.Common.Views;
using TelnoRen.Video.Common;
using TelnoRen.Common;
using TelnoRen.Model.Common;
using TelnoRen.Model.Data.StanceData.ForcePlate;
using TelnoRen.Model.State;
using TelnoRen.Video.Interfaces;
using TelnoRen.Model.DataComputation;
using TelnoRen.Model.System;
using TelnoRen.Present.GUI.UserControls.DataBoxes;
using TelnoRen.Model.Data.StanceData.Tactilus;
using TelnoRen.Model.ProgramSettings;
using System.ComponentModel;

namespace TelnoRen.Present.GUI.UserControls
{
    /// <summary>
    /// Interaction logic for DataBoxPanelControl.xaml
    /// </summary>
    public partial class DataBoxPanelControl : UserControl
    {
        /// <summary>
        /// 0=>Box1, 1=>Box2, etc.
        /// </summary>
        private readonly DataBoxControl[] _dataBoxControls;


        public DataBoxPanelControl()
        {
            InitializeComponent();
            // Design-time surfaces skip the wiring below, so _dataBoxControls stays null there and
            // no RequestsContent handlers are attached.
            if (InDesignMode) return;

            // The same four boxes are both the event sources and the peer set passed to
            // DataBoxHelper on every request.
            _dataBoxControls = new[] { Box1, Box2, Box3, Box4 };
            foreach (var dataBoxControl in _dataBoxControls)
            {
                dataBoxControl.RequestsContent += DataBoxRequestsContent;
            }
        }

        /// <summary>
        /// Reads the default value of the IsInDesignMode dependency property, which WPF reports as
        /// true inside a visual designer and false at run time; being static, it gives the same
        /// answer for every instance.
        /// </summary>
        private static bool InDesignMode
        {
            get
            {
                return
                    (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty,
                                                                    typeof(DependencyObject)).Metadata.DefaultValue;
            }
        }


        /// <summary>
        /// Handles RequestsContent from any of the four boxes by passing the requesting box, all
        /// four boxes and the requested type to DataBoxHelper.AssignUniqueContent.
        /// </summary>
        private void DataBoxRequestsContent(DataBoxControl requestorDBC, DataBoxType requestedType)
        {
            DataBoxHelper.AssignUniqueContent(requestorDBC, _dataBoxControls, requestedType);
        }

        /// <summary>
        /// Applies one content type to each box after filtering out raw types and de-duplicating,
        /// then gives every box the same view mode and viewport.
        /// </summary>
        private void SetDataBoxContents(DataBoxType box1Type, DataBoxType box2Type, DataBoxType box3Type,
                                        DataBoxType box4Type, ViewMode viewMode, ViewPort viewport)
        {
            // With raw data boxes disabled, a raw force plate or raw Tactilus request becomes
            // Empty; for example, the Arm request (COG, RawForceplate, Empty, Empty) ends up as
            // (COG, Empty, Empty, Empty).
            if (!SettingsModel.Instance.General.EnableRawDataboxes)
            {
                if (box1Type == DataBoxType.RawForceplate || box1Type == DataBoxType.RawTactilus) box1Type = DataBoxType.Empty;
                if (box2Type == DataBoxType.RawForceplate || box2Type == DataBoxType.RawTactilus) box2Type = DataBoxType.Empty;
                if (box3Type == DataBoxType.RawForceplate || box3Type == DataBoxType.RawTactilus) box3Type = DataBoxType.Empty;
                if (box4Type == DataBoxType.RawForceplate || box4Type == DataBoxType.RawTactilus) box4Type = DataBoxType.Empty;
            }

            // ensure the databox is unique
            box4Type = DataBoxFactory.EnsureUniqueDataBox(box4Type, new[] { box1Type, box2Type, box3Type });
            // Each later check sees the values already adjusted above it, so box3 is compared
            // against the new box4, and box2 against the new box3 and box4. Box1 never goes
            // through EnsureUniqueDataBox, so it always keeps the type it was given.
            box3Type = DataBoxFactory.EnsureUniqueDataBox(box3Type, new[] { box1Type, box2Type, box4Type });
            box2Type = DataBoxFactory.EnsureUniqueDataBox(box2Type, new[] { box1Type, box3Type, box4Type });

            // The boxes are filled, in order 1 to 4, only after all four types are settled.
            Box1.SetContent(box1Type, viewMode, viewport);
            Box2.SetContent(box2Type, viewMode, viewport);
            Box3.SetContent(box3Type, viewMode, viewport);
            Box4.SetContent(box4Type, viewMode, viewport);
        }

        /// <summary>
        /// Gives every box the same list of selectable types. The list passed in is edited in place
        /// rather than copied: List.Remove deletes the first matching raw entry from the caller's
        /// own list object.
        /// </summary>
        private void SetDataBoxLists(List<DataBoxType> boxTypes)
        {
            if (!SettingsModel.Instance.General.EnableRawDataboxes)
            {
                boxTypes.Remove(DataBoxType.RawForceplate);
                boxTypes.Remove(DataBoxType.RawTactilus);
            }

            Box1.SetDataboxList(boxTypes);
            Box2.SetDataboxList(boxTypes);
            Box3.SetDataboxList(boxTypes);
            Box4.SetDataboxList(boxTypes);
        }

        /// <summary>
        /// Chooses the layout for the current system state; take A is only read in the Analyze and
        /// Playback branch. Consider, any unlisted state, and Analyze or Playback with no take all
        /// empty every box and clear every list.
        /// </summary>
        public void UpdateDataBoxLayout()
        {
            ITake take = StateModel.Instance.Workspace.ActivePlaybackTakeA;

            switch (StateModel.Instance.Workspace.SystemState)
            {
                case SystemStateEnum.Consider:
                    SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, ViewMode.SingleSwing, ViewPort.One);
                    SetDataBoxLists(new List<DataBoxType>());

                    break;
                case SystemStateEnum.Analyze:
                case SystemStateEnum.Playback:
                    if (take == null)
                    {
                        SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, ViewMode.SingleSwing, ViewPort.One);
                        SetDataBoxLists(new List<DataBoxType>());
                        break;
                    }

                    // The three sensor flags give eight cases: launch monitor present or not, each
                    // combined with none, force plate only, pressure pad only, or both. With both
                    // plate and pad, the force plate layout is used; for example, plate plus pad
                    // without a launch monitor shows COG, RotationalForce, SwingDynamics and
                    // Comments from the DataBoxesPlayFP list.
                    bool hasForcePlate = take.Data.ForcePlate != null;
                    bool hasPressurePad = take.Data.PressurePad != null;
                    bool hasLaunchMonitor = take.Data.LaunchMonitor != null;

                    if (!hasLaunchMonitor)
                    {
                        if (!hasForcePlate && !hasPressurePad)
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesPlay);
                            SetDataBoxContents(DataBoxType.SwingDynamics, DataBoxType.Comments, DataBoxType.Empty, DataBoxType.Empty, ViewMode.SingleSwing, ViewPort.One);
                            // Using return here has the same effect as break, since nothing
                            // follows the switch.
                            return;
                        }
                        if (hasForcePlate && !hasPressurePad)
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayFP);
                            SetDataBoxContents(DataBoxType.COG, DataBoxType.RotationalForce, DataBoxType.SwingDynamics, DataBoxType.Comments, ViewMode.SingleSwing, ViewPort.One);
                            return;
                        }

                        if (!hasForcePlate && hasPressurePad)
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayPP);
                            SetDataBoxContents(DataBoxType.COG, DataBoxType.SwingDynamics, DataBoxType.Comments, DataBoxType.Empty, ViewMode.SingleSwing, ViewPort.One);
                            return;
                        }

                        SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayFP);
                        SetDataBoxContents(DataBoxType.COG, DataBoxType.RotationalForce, DataBoxType.SwingDynamics, DataBoxType.Comments, ViewMode.SingleSwing, ViewPort.One);
                        break;
                    }
                    else
                    {
                        if (!hasForcePlate && !hasPressurePad)
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayLM);
                            SetDataBoxContents(DataBoxType.Launchmonitor, DataBoxType.SwingDynamics, DataBoxType.Comments, DataBoxType.Empty, ViewMode.SingleSwing, ViewPort.One);
                            return;
                        }
                        if (hasForcePlate && !hasPressurePad)
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayFPLM);
                            SetDataBoxContents(DataBoxType.COG, DataBoxType.RotationalForce, DataBoxType.Launchmonitor, DataBoxType.SwingDynamics, ViewMode.SingleSwing, ViewPort.One);
                            return;
                        }

                        if (!hasForcePlate && hasPressurePad)
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayPPLM);
                            SetDataBoxContents(DataBoxType.COG, DataBoxType.Launchmonitor, DataBoxType.SwingDynamics, DataBoxType.Comments, ViewMode.SingleSwing, ViewPort.One);
                            return;
                        }

                        SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayFPLM);
                        SetDataBoxContents(DataBoxType.COG, DataBoxType.RotationalForce, DataBoxType.Launchmonitor, DataBoxType.SwingDynamics, ViewMode.SingleSwing, ViewPort.One);
                        break;
                    }

                // Arm reads the hardware settings rather than take data. An enabled force plate
                // wins over an enabled pressure pad, and the pressure pad case still offers the
                // DataBoxesArmFP list but shows only COG.
                case SystemStateEnum.Arm:
                    if (SystemModel.Instance.Settings.Hardware.ForcePlate.IsEnabled)
                    {
                        SetDataBoxLists(DataBoxTypeLists.DataBoxesArmFP);
                        SetDataBoxContents(DataBoxType.COG, DataBoxType.RawForceplate, DataBoxType.Empty, DataBoxType.Empty, ViewMode.SingleSwing, ViewPort.One);
                    }
                    else if (SystemModel.Instance.Settings.Hardware.PressurePad.IsEnabled)
                    {
                        SetDataBoxLists(DataBoxTypeLists.DataBoxesArmFP);
                        SetDataBoxContents(DataBoxType.COG, DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, ViewMode.SingleSwing, ViewPort.One);
                    }
                    else
                    {
                        SetDataBoxLists(DataBoxTypeLists.DataBoxesArm);
                        SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, ViewMode.SingleSwing, ViewPort.One);
                    }

                    break;

                default:
                    SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, ViewMode.SingleSwing, ViewPort.One);
                    SetDataBoxLists(new List<DataBoxType>());
                    break;
            }

        }
    }
}
