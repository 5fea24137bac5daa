/*
 * Displays swing tempo for the current take's analysis. PreparePlayback fills in the phase
 * durations in milliseconds, the back-to-down-swing ratio and a total-duration bar, and sets the
 * overlay and warning states. During playback, PlaybackPositionChanged grows the back-swing and
 * down-swing bars to match the position within each phase. Both bars share one scale: the full
 * SwingGrid width stands for take-away plus down-swing. Reset puts every label and bar back to
 * zero.
 */
using System;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.Model.Common;
using System.Windows;
using System.Windows.Controls;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    public partial class DynamicsBox : BaseDataBox
    {
        /// <summary>
        /// The total-duration bar maps the range from MinDuration to MaxDuration, 2000 ms in all,
        /// onto the width of OverallDurationGrid.
        /// </summary>
        private static readonly TimeSpan MaxDuration = TimeSpan.FromMilliseconds(2500);
        private static readonly TimeSpan MinDuration = TimeSpan.FromMilliseconds(500);

        public DynamicsBox()
        {
            InitializeComponent();
            DataBoxType = DataBoxType.SwingDynamics;
        }

        public override Grid ContentPage
        {
            get { return ContentGrid; }
        }

        public override Grid InfoPage
        {
            get { return InfoGrid; }
        }

        /// <summary>
        /// Sets all labels to 0 ms, blanks the ratio, zeroes the bar widths and makes everything
        /// visible except the total-duration ghost.
        /// </summary>
        public override void Reset()
        {
            BackSwingLabel.DescriptionLabel.Content = "Back swing";
            DownSwingLabel.DescriptionLabel.Content = "Down swing";
            DurationInfoLabel.DescriptionLabel.Content = "Tempo";

            // Reset all labels
            BackSwingLabel.DataLabel.Content = 0 + " ms";
            DownSwingLabel.DataLabel.Content = 0 + " ms";
            DurationInfoLabel.DataLabel.Content = 0 + " ms";
            SwingRatioDataLabel.Content = "";

            // Reset the rectangles
            BackSwingRectangle.Width = 0;
            DownSwingRectangle.Width = 0;
            TotalDurationRectangle.Width = 0;

            // Enable all rectangles
            BackSwingLabel.Visibility = Visibility.Visible;
            DownSwingLabel.Visibility = Visibility.Visible;
            DurationInfoLabel.Visibility = Visibility.Visible;

            BackSwingRectangle.Visibility = Visibility.Visible;
            DownSwingRectangle.Visibility = Visibility.Visible;
            TotalDurationRectangle.Visibility = Visibility.Visible;

            BackSwingGhostRectangle.Visibility = Visibility.Visible;
            DownSwingGhostRectangle.Visibility = Visibility.Visible;
            TotalDurationGhostRectangle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each phase is updated independently on every call. Example: take-away of 800 ms,
        /// down-swing of 200 ms and a 500 px grid. At 400 ms into take-away the back bar is
        /// 500/1000*400 = 200 px. Past the end of take-away it is 400 px, and a full down-swing
        /// adds 100 px.
        /// </summary>
        public override void PlaybackPositionChanged(TimeSpan playbackPosition)
        {
            SwingAnalysis analysis = CurrentTakeAnalysis;
            if (analysis == null)
                return;

            TimeSpan totalDuration = analysis.TakeAwayPhase.Duration + analysis.DownSwingPhase.Duration;

            if (playbackPosition >= analysis.TakeAwayPhase.Start && playbackPosition <= analysis.TakeAwayPhase.End)
            {
                TimeSpan taDurationPoint = playbackPosition - analysis.TakeAwayPhase.Start;
                BackSwingRectangle.Width = SwingGrid.ActualWidth / totalDuration.TotalMilliseconds * taDurationPoint.TotalMilliseconds;
            }

            if (playbackPosition >= analysis.DownSwingPhase.Start && playbackPosition <= analysis.DownSwingPhase.End)
            {
                TimeSpan dsDurationPoint = playbackPosition - analysis.DownSwingPhase.Start;
                DownSwingRectangle.Width = SwingGrid.ActualWidth / totalDuration.TotalMilliseconds * dsDurationPoint.TotalMilliseconds;
            }

            // Positions outside a phase snap its bar to empty or full, so seeking jumps straight
            // to the right state.
            if (playbackPosition < analysis.TakeAwayPhase.Start)
                BackSwingRectangle.Width = 0;

            if (playbackPosition > analysis.TakeAwayPhase.End)
                BackSwingRectangle.Width = SwingGrid.ActualWidth / totalDuration.TotalMilliseconds * analysis.TakeAwayPhase.Duration.TotalMilliseconds;


            if (playbackPosition < analysis.DownSwingPhase.Start)
                DownSwingRectangle.Width = 0;

            if (playbackPosition > analysis.DownSwingPhase.End)
                DownSwingRectangle.Width = SwingGrid.ActualWidth / totalDuration.TotalMilliseconds * analysis.DownSwingPhase.Duration.TotalMilliseconds;
        }

        protected override bool IsDataOK()
        {
            return true;
        }

        /// <summary>
        /// A missing analysis or missing SwingFacts falls back to Reset.
        /// </summary>
        public override void PreparePlayback()
        {
            SwingAnalysis analysis = CurrentTakeAnalysis;
            if (analysis == null || analysis.SwingFacts == null)
            {
                Reset();
                return;
            }

            // Enable all rectangles
            BackSwingLabel.Visibility = Visibility.Visible;
            DownSwingLabel.Visibility = Visibility.Visible;
            DurationInfoLabel.Visibility = Visibility.Visible;
            BackSwingRectangle.Visibility = Visibility.Visible;
            DownSwingRectangle.Visibility = Visibility.Visible;
            TotalDurationRectangle.Visibility = Visibility.Visible;
            BackSwingGhostRectangle.Visibility = Visibility.Visible;
            DownSwingGhostRectangle.Visibility = Visibility.Visible;
            TotalDurationGhostRectangle.Visibility = Visibility.Collapsed;

            TimeSpan totalDuration = analysis.TakeAwayPhase.Duration + analysis.DownSwingPhase.Duration;
            // Fill in the infobox data
            BackSwingLabel.DataLabel.Content = analysis.TakeAwayPhase.Duration.TotalMilliseconds + " ms";
            // Ghost bars show the full extent of each phase, End minus Start, on the same scale as
            // the live bars.
            TimeSpan taGhostDuration = analysis.TakeAwayPhase.End - analysis.TakeAwayPhase.Start;
            BackSwingGhostRectangle.Width = SwingGrid.ActualWidth / totalDuration.TotalMilliseconds * taGhostDuration.TotalMilliseconds;
            TimeSpan dsGhostDuration = analysis.DownSwingPhase.End - analysis.DownSwingPhase.Start;
            DownSwingGhostRectangle.Width = SwingGrid.ActualWidth / totalDuration.TotalMilliseconds * dsGhostDuration.TotalMilliseconds;
            DownSwingLabel.DataLabel.Content = analysis.DownSwingPhase.Duration.TotalMilliseconds + " ms";
            DurationInfoLabel.DataLabel.Content = totalDuration.TotalMilliseconds + " ms";

            // Calculate Swing ratio (Time Ratio)
            double swingRatio = analysis.TakeAwayPhase.Duration.TotalMilliseconds / analysis.DownSwingPhase.Duration.TotalMilliseconds;
            swingRatio = Math.Round(swingRatio, 1);
            SwingRatioDataLabel.Content = swingRatio + " : 1";

            // Total duration visualisation
            TimeSpan overallDurationLength = totalDuration - TimeSpan.FromMilliseconds(500);
            double durationRatio = overallDurationLength.TotalMilliseconds / (MaxDuration - MinDuration).TotalMilliseconds;
            if (durationRatio > 0)
                TotalDurationRectangle.Width = OverallDurationGrid.ActualWidth * durationRatio;


            // Text label:
            if (analysis.KeyPoints.StartOfTakeAway == TelnoRen.DALRETIX.Analysis.SwingAnalysis.DefaultKeyPoints.StartOfTakeAway &&
                analysis.KeyPoints.TBS == TelnoRen.DALRETIX.Analysis.SwingAnalysis.DefaultKeyPoints.TBS &&
                analysis.KeyPoints.StartOfRelax == TelnoRen.DALRETIX.Analysis.SwingAnalysis.DefaultKeyPoints.StartOfRelax)
            {
                OverLayTextViewbox.Visibility = Visibility.Visible;
                OverLayText.Visibility = Visibility.Visible;
                ContentGrid.Opacity = 0.2;
            }
            else
            {
                OverLayTextViewbox.Visibility = Visibility.Collapsed;
                OverLayText.Visibility = Visibility.Collapsed;
                ContentGrid.Opacity = 1.0;
            }

            // Warning label:
            if (analysis.KeyPoints.TBS - analysis.KeyPoints.StartOfTakeAway > TimeSpan.FromSeconds(3) ||
                analysis.KeyPoints.Impact - analysis.KeyPoints.TBS > TimeSpan.FromSeconds(2))
            {
                WarningBorder.Visibility = Visibility.Visible;
            }
            else
            {
                WarningBorder.Visibility = Visibility.Collapsed;
            }
        }
    }
}
