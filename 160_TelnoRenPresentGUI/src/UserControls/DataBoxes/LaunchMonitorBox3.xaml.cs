/*
 * Fills the labels of a data box with launch-monitor values from the current take analysis when
 * playback is prepared. Most values pass through LMDataConverter with the unit system from the
 * settings, and the rest are shown as raw numbers or strings. Reset and PlaybackPositionChanged do
 * nothing and both pages return null, so the box shows fixed values for each take that do not
 * follow the playback position.
 */
using System;
using System.Windows.Controls;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Present.ValueConverters;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    public partial class LaunchMonitorBox3 : BaseDataBox
    {
        public LaunchMonitorBox3()
        {
            InitializeComponent();
            DataBoxType = DataBoxType.Launchmonitor;
        }

        /// <summary>
        /// Each link is checked in turn, so a missing analysis or DataView gives false instead of
        /// throwing.
        /// </summary>
        protected override bool IsDataOK()
        {
            return CurrentTakeAnalysis != null
                && CurrentTakeAnalysis.DataView != null
                && CurrentTakeAnalysis.DataView.IsLaunchMonitorOK;
        }

        public override void Reset()
        {
        }

        public override void PreparePlayback()
        {
            DataBoxType = DataBoxType.Launchmonitor;

            // Only CurrentTakeAnalysis is checked here; DataView, LaunchMonitor and StrokeData are
            // dereferenced directly and must be non-null whenever an analysis is present.
            if (CurrentTakeAnalysis != null)
            {
                ILaunchData launchData = CurrentTakeAnalysis.DataView.LaunchMonitor.StrokeData.LaunchData;
                ILandingData launchMonitorLandingData = CurrentTakeAnalysis.DataView.LaunchMonitor.StrokeData.LandingFlatImpact;
                
                // The unit system is read once for each call, so the labels only reflect a later
                // change of units after PreparePlayback runs again.
                var unitSystem = SettingsModel.Instance.General.Units;

                // If either data set is missing, no label is written and each one keeps the text
                // from the previous take.
                if (launchData != null && launchMonitorLandingData != null)
                {
                    // LaunchData Stats
                    BallSpeedLabel.ValueLabel.Content = LMDataConverter.Speed.Convert(launchData.BallSpeed.GetValueOrDefault(), typeof(double), unitSystem, null);
                    // GetValueOrDefault turns a missing reading into 0, so an absent smash factor
                    // is displayed as a converted zero rather than left blank.
                    SmashFactorLabel.ValueLabel.Content = LMDataConverter.SmashFactor.Convert(launchData.SmashFactor.GetValueOrDefault(), typeof(double), unitSystem, null);
                    CarryLabel.ValueLabel.Content = LMDataConverter.Distance.Convert(launchMonitorLandingData.Carry, typeof(double), unitSystem, null);
                    // Spin rate skips the converter and always gets the fixed " rpm" suffix,
                    // whatever the unit system is.
                    SpinRateLabel.ValueLabel.Content = launchData.SpinRate.GetValueOrDefault() + " rpm";
                    ClubSpeedLabel.ValueLabel.Content = LMDataConverter.Speed.Convert(launchData.ClubSpeed.GetValueOrDefault(), typeof(double), unitSystem, null);

                    // Total
                    LandingTotalLabel.ValueLabel.Content = LMDataConverter.Distance.Convert(CurrentTakeAnalysis.DataView.LaunchMonitor.StrokeData.LandingTotal.Carry, typeof(double), unitSystem, null);

                    // Club and Ball
                    SpinAxisHLabel.ValueLabel.Content = launchData.SpinAxisHorizontal.GetValueOrDefault() + " rpm";
                    // Both spin-axis components are also shown unconverted with the same " rpm"
                    // suffix.
                    SpinAxisVLabel.ValueLabel.Content = launchData.SpinAxisVertical.GetValueOrDefault() + " rpm";
                    // Club path and the swing-plane values are shown with plain ToString, which
                    // formats them in the current culture with no unit conversion.
                    ClubPathLabel.ValueLabel.Content = launchData.ClubPath.GetValueOrDefault().ToString();
                    AttackAngleLabel.ValueLabel.Content = LMDataConverter.Angle.Convert(launchData.AttackAngle.GetValueOrDefault(), typeof(double), unitSystem, null);
                    SwingPlaneHLabel.ValueLabel.Content = launchData.SwingPlaneHorizontal.GetValueOrDefault().ToString();
                    SwingPlaneVLabel.ValueLabel.Content = launchData.SwingPlaneVertical.GetValueOrDefault().ToString();

                    // Landing
                    SideLabel.ValueLabel.Content = LMDataConverter.Distance.Convert(launchMonitorLandingData.Side, typeof(double), unitSystem, null);
                    HAngleLabel.ValueLabel.Content = LMDataConverter.Angle.Convert(launchMonitorLandingData.HorizontalAngle, typeof(double), unitSystem, null);
                    VAngleLabel.ValueLabel.Content = LMDataConverter.Angle.Convert(launchMonitorLandingData.VerticalAngle, typeof(double), unitSystem, null);

                    // Gradatec
                    BallHAngleLabel.ValueLabel.Content = LMDataConverter.Angle.Convert(launchData.BallHorizontalAngle.GetValueOrDefault(), typeof(double), unitSystem, null);
                    BallVAngleLabel.ValueLabel.Content = LMDataConverter.Angle.Convert(launchData.BallVerticalAngle.GetValueOrDefault(), typeof(double), unitSystem, null);
                    DynamicLoftLabel.ValueLabel.Content = launchData.DynamicLoft.GetValueOrDefault().ToString();
                    FaceAngleLabel.ValueLabel.Content = LMDataConverter.Angle.Convert(launchData.FaceAngle.GetValueOrDefault(), typeof(double), unitSystem, null);
                    // This speed comes from the flat-impact landing data, not from the launch data
                    // used for ball and club speed.
                    SpeedLabel.ValueLabel.Content = LMDataConverter.Speed.Convert(launchMonitorLandingData.Speed, typeof(double), unitSystem, null);
                }
            }
        }

        /// <summary>
        /// The values do not depend on time, so a change of playback position needs no update.
        /// </summary>
        public override void PlaybackPositionChanged(TimeSpan timeMilliseconds)
        {
        }
 

        public override Grid ContentPage =>
            null;


        public override Grid InfoPage =>
            null;

    }
}
