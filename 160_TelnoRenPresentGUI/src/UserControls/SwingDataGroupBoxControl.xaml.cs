/*
 * Decides which data box each of the four panel slots shows, and which box types each slot may
 * offer, from the current system state and the loaded playback take. UpdateDataBoxLayout picks
 * default contents and a type list for each state. SetDataBoxLists hands every slot the same list,
 * and SetDataBoxContents builds a fresh box per slot through DataBoxFactory. Both helpers drop the
 * RawForceplate and RawTactilus types when the general EnableRawDataboxes setting is off.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.State;
using TelnoRen.Model.System;
using TelnoRen.Present.GUI.UserControls.DataBoxes;


namespace TelnoRen.Present.GUI.UserControls
{
    public partial class SwingDataGroupBoxControl : UserControl
    {
        public SwingDataGroupBoxControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each slot gets a new instance from DataBoxFactory, and raw types become Empty when raw
        /// boxes are disabled. For example, in EvaluationArm with the force plate enabled, Box2
        /// asks for RawForceplate and ends up Empty if the setting is off. All four boxes share the
        /// same mode and port.
        /// </summary>
        private void SetDataBoxContents(DataBoxType box1Content, DataBoxType box2Content, 
            DataBoxType box3Content, DataBoxType box4Content, ViewMode mode, ViewPort port)
        {
            if(!SettingsModel.Instance.General.EnableRawDataboxes)
            {
                if (box1Content == DataBoxType.RawForceplate || box1Content == DataBoxType.RawTactilus)
                    box1Content = DataBoxType.Empty;
                if (box2Content == DataBoxType.RawForceplate || box2Content == DataBoxType.RawTactilus)
                    box2Content = DataBoxType.Empty;
                if (box3Content == DataBoxType.RawForceplate || box3Content == DataBoxType.RawTactilus)
                    box3Content = DataBoxType.Empty;
                if (box4Content == DataBoxType.RawForceplate || box4Content == DataBoxType.RawTactilus)
                    box4Content = DataBoxType.Empty;
            }
            Box1.SetContent(DataBoxFactory.CreateDataBox(box1Content), mode, port);
            Box2.SetContent(DataBoxFactory.CreateDataBox(box2Content), mode, port);
            Box3.SetContent(DataBoxFactory.CreateDataBox(box3Content), mode, port);
            Box4.SetContent(DataBoxFactory.CreateDataBox(box4Content), mode, port);
        }

        /// <summary>
        /// List.Remove changes the list it is given and removes only the first occurrence of each
        /// raw type; all four slots then receive that same list reference.
        /// </summary>
        private void SetDataBoxLists(List<DataBoxType> boxTypes)
        {
            if(!SettingsModel.Instance.General.EnableRawDataboxes)
            {
                boxTypes.Remove(DataBoxType.RawForceplate);
                boxTypes.Remove(DataBoxType.RawTactilus);
            }
            Box1.SetDataboxList(boxTypes);
            Box2.SetDataboxList(boxTypes);
            Box3.SetDataboxList(boxTypes);
            Box4.SetDataboxList(boxTypes);
        }

        public void UpdateDataBoxLayout()
        {
            // Every branch sets both the type list and the contents, so no slot keeps boxes chosen
            // for a previous state.
            switch (StateModel.Instance.Workspace.SystemState)
            {
                case SystemStateEnum.STARTUP:
                    {
                        SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty,
                                       ViewMode.Normal, ViewPort.Single);
                        // A new empty list leaves each slot with no box types to choose from.
                        SetDataBoxLists(new List<DataBoxType>());
                    }
                    break;
                case SystemStateEnum.PLAYBACK:
                    {
                        // With no take loaded in playback, the panel is blanked exactly as at
                        // startup.
                        if (StateModel.Instance.Workspace.ActivePlaybackTakeA == null) //empty room...
                        {
                            SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty,
                                               ViewMode.Normal, ViewPort.Single);
                            SetDataBoxLists(new List<DataBoxType>());
                        }
                        else
                        {
                            // Take A's data decides the layout. With force plate data, the slots
                            // default to COG, RotationalForce and SwingDynamics, then
                            // Launchmonitor if launch monitor data exists, otherwise Acceleration.
                            if (StateModel.Instance.Workspace.ActivePlaybackTakeA.Data.ForcePlate != null)
                            {                                
                                if (StateModel.Instance.Workspace.ActivePlaybackTakeA.Data.LaunchMonitor != null)
                                {
                                    SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayFPLM);
                                }
                                else
                                {
                                    SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayFP);
                                }

                                if (StateModel.Instance.Workspace.ActivePlaybackTakeA.Data.LaunchMonitor != null)
                                {
                                    SetDataBoxContents(DataBoxType.COG, DataBoxType.RotationalForce, DataBoxType.SwingDynamics, DataBoxType.Launchmonitor,
                                            ViewMode.Normal, ViewPort.Single);
                                }
                                else
                                {
                                    SetDataBoxContents(DataBoxType.COG, DataBoxType.RotationalForce, DataBoxType.SwingDynamics, DataBoxType.Acceleration,
                                            ViewMode.Normal, ViewPort.Single);
                                }
                            }
                            else
                            {
                                // Without force plate data, only SwingDynamics and Comments are
                                // shown by default; the offered list still depends on whether
                                // launch monitor data exists.
                                if (StateModel.Instance.Workspace.ActivePlaybackTakeA.Data.LaunchMonitor != null)
                                {
                                    SetDataBoxLists(DataBoxTypeLists.DataBoxesPlayLM);
                                }
                                else
                                {
                                    SetDataBoxLists(DataBoxTypeLists.DataBoxesPlay);
                                }
                                SetDataBoxContents(DataBoxType.SwingDynamics, DataBoxType.Comments, DataBoxType.Empty, DataBoxType.Empty,
                                            ViewMode.Normal, ViewPort.Single);
                            }
                        }
                    }
                    break;
                case SystemStateEnum.EvaluationArm:
                    {
                        // In EvaluationArm, the hardware force plate setting, not the take's data,
                        // chooses the layout.
                        if (SystemModel.Instance.Settings.Hardware.ForcePlate.IsEnabled)
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesArmFP);
                            SetDataBoxContents(DataBoxType.COG, DataBoxType.RawForceplate, DataBoxType.Empty, DataBoxType.Empty,
                                                  ViewMode.Normal, ViewPort.Single);
                        }
                        else
                        {
                            SetDataBoxLists(DataBoxTypeLists.DataBoxesArm);    
                            SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty,
                                                  ViewMode.Normal, ViewPort.Single);
                        }
                    }
                    break;
                // Any other state gets an empty type list and four Empty boxes.
                default:
                    {
                        SetDataBoxContents(DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty, DataBoxType.Empty,
                                       ViewMode.Normal, ViewPort.Single);
                        SetDataBoxLists(new List<DataBoxType>());
                    }
                    break;
            }
        }
    }
}
