/*
 * Shows the launch monitor numbers for the current take: ball speed, smash factor, carry, spin,
 * launch angle and landing angle. PreparePlayback reads the stroke's launch and landing data once
 * and formats it into labels. It uses the unit setting from the global program settings. Reset
 * clears those labels. The data check requires the analysis, its data view and the view's launch
 * monitor flag to all be present. Moving the playback position changes nothing, so the values stay
 * fixed for the whole take.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using TelnoRen.Model.Common;
using TelnoRen.Present.Common;
using TelnoRen.Model.Interfaces.AutoTakeAlgorithm;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    /// <summary>
    /// Interaction logic for LaunchMonitorBox.xaml
    /// </summary>
    public partial class LaunchMonitorBox : BaseDataBox
    {
        public LaunchMonitorBox()
        {
            this.InitializeComponent();

            this.DataBoxType = DataBoxType.Launchmonitor;
        }

        #region IPanelModule Members

        public override Grid ContentPage
        {
            get { return this.ContentGrid; }
        }

        public override Grid InfoPage
        {
            get { return this.InfoGrid; }
        }

        #endregion

        /// <summary>
        /// Resets the fields.
        /// </summary>
        public override void Reset()
        {
            // A chained assignment gives all six labels the empty string in one statement.
            this.BallspeedLabel.Content = 
            this.SmashFactorLabel.Content =
            this.CarryLabel.Content = 
            this.LaunchSpinLabel.Content = 
            this.VertLaunchLabel.Content = 
            this.LandAngleLabel.Content = "";
            // Clears the launch monitor image together with the text fields.
            this.LaunchMonitorImage = null;
        }

        protected override bool IsDataOK()
        {
            // The checks short-circuit from left to right, so DataView is only read after
            // CurrentTakeAnalysis is known to be non-null.
            return this.CurrentTakeAnalysis != null &&
                    this.CurrentTakeAnalysis.DataView != null &&
                    this.CurrentTakeAnalysis.DataView.IsLaunchMonitorOK;
        }

        public override void PreparePlayback() 
        {
            // Sets the box type again each time playback is prepared.
            this.DataBoxType = DataBoxType.Launchmonitor;

            if (this.CurrentTakeAnalysis != null)
            {
                var launchData = this.CurrentTakeAnalysis.DataView.LaunchMonitor.StrokeData.LaunchData;
                var landingData = this.CurrentTakeAnalysis.DataView.LaunchMonitor.StrokeData.LandingFlatImpact;

                var unit = TelnoRen.Model.ProgramSettings.SettingsModel.Instance.General.Units;

                // If either the launch data or the landing data is missing, the labels are not
                // touched and keep their earlier content.
                if (launchData != null && landingData != null)
                {
                    // Any missing nullable reading becomes 0. For example, a null SpinRate is
                    // shown as "0 rpm".
                    double ballSpeed = launchData.BallSpeed.GetValueOrDefault(),
                           smashFactor = launchData.SmashFactor.GetValueOrDefault(),
                           spinRate = launchData.SpinRate.GetValueOrDefault(),
                           launchAngle = launchData.BallVerticalAngle.GetValueOrDefault(),
                           carry = landingData.Carry,
                           landAngle = landingData.VerticalAngle;

                    // Spin rate skips the unit converters and is always shown raw in rpm, whatever
                    // the unit setting.
                    string strSpinRate = spinRate + " rpm";

                    // Each LMDataConverter gets the unit as its converter parameter, so the speed,
                    // distance and angle text follows the current unit setting.
                    this.BallspeedLabel.Content = Present.ValueConverters.LMDataConverter.Speed.Convert(ballSpeed, typeof(double), unit, null);
                    this.SmashFactorLabel.Content = Present.ValueConverters.LMDataConverter.SmashFactor.Convert(smashFactor, typeof(double), unit, null);
                    this.VertLaunchLabel.Content = Present.ValueConverters.LMDataConverter.Angle.Convert(launchAngle, typeof(double), unit, null);
                    this.CarryLabel.Content = Present.ValueConverters.LMDataConverter.Distance.Convert(carry, typeof(double), unit, null);
                    this.LandAngleLabel.Content = Present.ValueConverters.LMDataConverter.Angle.Convert(landAngle, typeof(double), unit, null);
                    this.LaunchSpinLabel.Content = strSpinRate;
                }
            }
        }

        /// <summary>
        /// Left empty: the values describe the whole stroke and do not change with time.
        /// </summary>
        public override void PlaybackPositionChanged(TimeSpan time)
        {
        }
    }
}
