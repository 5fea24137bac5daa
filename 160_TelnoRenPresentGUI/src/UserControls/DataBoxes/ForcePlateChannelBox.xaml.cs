/*
 * Shows eight force plate channels as clamped bars with text labels, plus a total weight. It works
 * in two modes. In playback, PlaybackPositionChanged reads recorded channels at a time position.
 * In live mode, LiveForcePlateDataUpdated reads each channel's latest sample. PreparePlayback and
 * PrepareLive switch the enabled checkbox and zero-set button between modes, and the checkbox
 * state is remembered across the switch. The checkbox also colors the labels white or red. In live
 * mode, an explicitly unchecked box adds the device's zero-set data onto the channel values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Model.Data;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Common;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    /// <summary>
    /// Interaction logic for ForcePlateChannelBox.xaml
    /// </summary>
    public partial class ForcePlateChannelBox
    {
        /// <summary>
        /// Bounds for bar heights. A channel value maps straight to a height and is clamped, so 130
        /// gives 100 and -4 gives 0.
        /// </summary>
        private const int MaxBarHeight = 100;
        private const int MinBarHeight = 0;

        /// <summary>
        /// The bar and label lists are parallel, so the same index is the same channel. Reset
        /// depends on their order and equal counts.
        /// </summary>
        private readonly List<Rectangle> m_BarList;
        private readonly List<Label> m_LabelList;

        /// <summary>
        /// Stays null until the checkbox changes while it is enabled. PrepareLive writes it back to
        /// IsChecked, so a null there leaves the box neither checked nor unchecked.
        /// </summary>
        private bool? m_EnabledCheckBox_LastChecked;

        public ForcePlateChannelBox()
        {
            InitializeComponent();
            DataBoxType = DataBoxType.RawForceplate;

            // The order here must match m_LabelList entry for entry.
            m_BarList = new List<Rectangle>
                            {
                                FrontLeftZBar,
                                FrontRightZBar,
                                BackLeftZBar,
                                BackRightZBar,
                                FrontXBar,
                                BackXBar,
                                MiddleYBar,
                                Reserved1Bar
                            };
            m_LabelList = new List<Label>
                              {
                                  FrontLeftZLabel,
                                  FrontRightZLabel,
                                  BackLeftZLabel,
                                  BackRightZLabel,
                                  FrontXLabel,
                                  BackXLabel,
                                  MiddleYLabel,
                                  Reserved1Label
                              };

            // One handler serves both events, so it reads IsChecked instead of relying on which
            // event fired.
            EnabledCheckBox.Checked += EnabledCheckBox_Checked;
            EnabledCheckBox.Unchecked += EnabledCheckBox_Checked;
            ZeroSetButton.Click += ZeroSetButton_Click;
        }

        /// <summary>
        /// Acts on the shared device instance and does not depend on any state in this box.
        /// </summary>
        private static void ZeroSetButton_Click(object sender, RoutedEventArgs e)
        {
            DataModel.Instance.HardwareDevices.ForcePlate.ZeroSet();
        }

        /// <summary>
        /// Both Checked and Unchecked are hooked; while the box is enabled it also records the
        /// state for PrepareLive.
        /// </summary>
        private void EnabledCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // PreparePlayback disables the box before unchecking it, so that unchecking is not
            // recorded and the last live choice survives playback.
            if (EnabledCheckBox.IsEnabled)
                m_EnabledCheckBox_LastChecked = EnabledCheckBox.IsChecked;
            // A null IsChecked counts as unchecked here and gives red labels. Reserved1Label keeps
            // its color in both branches.
            if (EnabledCheckBox.IsChecked.GetValueOrDefault())
            {
                WeightLabel.Foreground = Brushes.White;
                FrontLeftZLabel.Foreground = Brushes.White;
                FrontRightZLabel.Foreground = Brushes.White;
                BackLeftZLabel.Foreground = Brushes.White;
                BackRightZLabel.Foreground = Brushes.White;
                FrontXLabel.Foreground = Brushes.White;
                BackXLabel.Foreground = Brushes.White;
                MiddleYLabel.Foreground = Brushes.White;
            }
            else
            {
                WeightLabel.Foreground = Brushes.Red;
                FrontLeftZLabel.Foreground = Brushes.Red;
                FrontRightZLabel.Foreground = Brushes.Red;
                BackLeftZLabel.Foreground = Brushes.Red;
                BackRightZLabel.Foreground = Brushes.Red;
                FrontXLabel.Foreground = Brushes.Red;
                BackXLabel.Foreground = Brushes.Red;
                MiddleYLabel.Foreground = Brushes.Red;
            }
        }

        public override Grid ContentPage
        {
            get { return ContentGrid; }
        }

        public override Grid InfoPage
        {
            get { return InfoGrid; }
        }

        public override void Reset()
        {
            // Guards the index pairing used in the loop below.
            if (m_BarList.Count != m_LabelList.Count)
                throw new Exception("Number of bars and labels were not equal! This should never happen.");

            for (int i = 0; i < m_BarList.Count; i++)
            {
                // Every channel starts at mid height, and its label shows "50%".
                m_BarList[i].Height = 50;
                m_LabelList[i].Content = Convert.ToInt32(m_BarList[i].Height) + "%";
            }
        }

        protected override bool IsDataOK()
        {
            // All three must hold. PlaybackPositionChanged reads these objects without its own
            // null checks.
            return CurrentTakeAnalysis != null && CurrentTakeAnalysis.DataView != null &&
                   CurrentTakeAnalysis.DataView.IsForcePlateOK;
        }

        public override void PlaybackPositionChanged(TimeSpan playbackPosition)
        {
            var channels = CurrentTakeAnalysis.DataView.AllChannels;
            // Weight is the sum of the four vertical channels at the first sample after the
            // position. For example, 20 + 20 + 15 + 15 gives 70.
            var weight = channels.FrontLeftZ.GetFirstAfter(playbackPosition).Value +
                         channels.FrontRightZ.GetFirstAfter(playbackPosition).Value +
                         channels.BackLeftZ.GetFirstAfter(playbackPosition).Value +
                         channels.BackRightZ.GetFirstAfter(playbackPosition).Value;
            // "#0.0" gives one decimal with at least one integer digit. The person's stored weight
            // follows in parentheses, e.g. "Weight: 70.0 kg (72.5)".
            WeightLabel.Content = string.Format("Weight: {0} kg ({1})", weight.ToString("#0.0"),
                                                CurrentTakeAnalysis.PersonWeight.ToString("#0.0"));
            UpdateChannelVisualPlayback(playbackPosition, channels.FrontLeftZ, FrontLeftZLabel, FrontLeftZBar);
            UpdateChannelVisualPlayback(playbackPosition, channels.FrontRightZ, FrontRightZLabel, FrontRightZBar);
            UpdateChannelVisualPlayback(playbackPosition, channels.BackLeftZ, BackLeftZLabel, BackLeftZBar);
            UpdateChannelVisualPlayback(playbackPosition, channels.BackRightZ, BackRightZLabel, BackRightZBar);
            UpdateChannelVisualPlayback(playbackPosition, channels.FrontX, FrontXLabel, FrontXBar);
            UpdateChannelVisualPlayback(playbackPosition, channels.BackX, BackXLabel, BackXBar);
            UpdateChannelVisualPlayback(playbackPosition, channels.MiddleY, MiddleYLabel, MiddleYBar);
            // The reserved channel is drawn from recorded data in playback, unlike the fixed value
            // used live.
            UpdateChannelVisualPlayback(playbackPosition, channels.Reserved, Reserved1Label, Reserved1Bar);
        }

        public override void PreparePlayback()
        {
            // Disabling first means the unchecking below does not overwrite
            // m_EnabledCheckBox_LastChecked.
            EnabledCheckBox.IsEnabled = false;
            EnabledCheckBox.IsChecked = false;
            ZeroSetButton.IsEnabled = false;
        }

        /// <summary>
        /// An empty vector returns early and leaves the label and bar showing their previous
        /// values.
        /// </summary>
        private static void UpdateChannelVisualPlayback(TimeSpan time, IDataVector data, Label label, Rectangle bar)
        { 
            if (data.Count <= 0)
                return;
            var info = data.GetFirstAfter(time);
            label.Content = info.GetValueString();
            // Clamped into MinBarHeight..MaxBarHeight, so the bar never grows past the box or goes
            // negative.
            bar.Height = Math.Min(MaxBarHeight, Math.Max(MinBarHeight, info.Value));
        }

        /// <summary>
        /// Live channels arrive as masses, so the label is kilograms with one decimal and no space,
        /// e.g. "72.3kg".
        /// </summary>
        private static void UpdateChannelVisualLive(SIMass data, Label label, Rectangle bar)
        {
            label.Content = data.Kilograms.ToString("#0.0") + "kg";
            bar.Height = Math.Min(MaxBarHeight, Math.Max(MinBarHeight, data.Kilograms));
        }

        /// <summary>
        /// Stance data from the tactile device has no effect on this box.
        /// </summary>
        public override void LiveTactilusDataUpdated(IStanceInfo stanceInfo)
        {
        }

        public override void LiveForcePlateDataUpdated()
        {
            // With no channels, nothing is updated and the bars keep their last values.
            var channels = AnalysisModel.Instance.LiveForcePlateDataView.Channels;
            if (channels == null || channels.Count == 0)
                return;
            // Each channel's newest element is converted to kilograms and then wrapped as an
            // SIMass.
            var frontLeftZ = SIMass.FromKilograms(channels.FrontLeftZ.LastElement.ConvertTo(SIUnitTypes.Kilogram).Value);
            var frontRightZ = SIMass.FromKilograms(channels.FrontRightZ.LastElement.ConvertTo(SIUnitTypes.Kilogram).Value);
            var backLeftZ = SIMass.FromKilograms(channels.BackLeftZ.LastElement.ConvertTo(SIUnitTypes.Kilogram).Value);
            var backRightZ= SIMass.FromKilograms(channels.BackRightZ.LastElement.ConvertTo(SIUnitTypes.Kilogram).Value);
            var frontX = SIMass.FromKilograms(channels.FrontX.LastElement.ConvertTo(SIUnitTypes.Kilogram).Value);
            var backX = SIMass.FromKilograms(channels.BackX.LastElement.ConvertTo(SIUnitTypes.Kilogram).Value);
            var middleY = SIMass.FromKilograms(channels.MiddleY.LastElement.ConvertTo(SIUnitTypes.Kilogram).Value);
            // The reserved channel has no live source and is held at 50 kg, so its bar sits at mid
            // height with "50.0kg".
            var reserved = SIMass.FromKilograms(50.0);

            // GetValueOrDefault(true) treats a null state as checked, so only an explicitly
            // unchecked box adds zero-set data.
            if (!EnabledCheckBox.IsChecked.GetValueOrDefault(true))
            {
                var device = DataModel.Instance.HardwareDevices.ForcePlate;
                // Offsets are applied only once the device has a zero set; before that, raw values
                // are shown.
                if (device.IsZeroSet)
                {
                    var zeroData = device.GetZeroSetData();
                    // Zero-set entries are indexed per channel. Indices 4 and 5 are the front
                    // vertical channels, 2 and 3 the back ones, and 6 to 8 the horizontal ones.
                    // Indices 0 and 1 are not read here.
                    frontLeftZ += zeroData[4];
                    frontRightZ += zeroData[5];
                    backLeftZ += zeroData[2];
                    backRightZ += zeroData[3];
                    frontX += zeroData[6];
                    backX += zeroData[7];
                    middleY += zeroData[8];
                }
            }

            // Summed after any zero-set offsets, so the shown weight matches the four vertical
            // bars. The live label has no person weight, unlike playback.
            var weight = frontLeftZ + frontRightZ + backLeftZ + backRightZ;
            WeightLabel.Content = string.Format("Weight: {0} kg", weight.Kilograms.ToString("#0.0"));
            UpdateChannelVisualLive(frontLeftZ, FrontLeftZLabel, FrontLeftZBar);
            UpdateChannelVisualLive(frontRightZ, FrontRightZLabel, FrontRightZBar);
            UpdateChannelVisualLive(backLeftZ, BackLeftZLabel, BackLeftZBar);
            UpdateChannelVisualLive(backRightZ, BackRightZLabel, BackRightZBar);
            UpdateChannelVisualLive(frontX, FrontXLabel, FrontXBar);
            UpdateChannelVisualLive(backX, BackXLabel, BackXBar);
            UpdateChannelVisualLive(middleY, MiddleYLabel, MiddleYBar);
            UpdateChannelVisualLive(reserved, Reserved1Label, Reserved1Bar);
        }

        public override void PrepareLive()
        {
            // Restores the choice recorded before playback. Setting IsChecked raises the checkbox
            // handler again, which recolors the labels.
            EnabledCheckBox.IsEnabled = true;
            EnabledCheckBox.IsChecked = m_EnabledCheckBox_LastChecked;
            ZeroSetButton.IsEnabled = true;
        }
    }
}
