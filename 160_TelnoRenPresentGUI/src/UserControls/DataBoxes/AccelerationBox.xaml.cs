/*
 * Shows torque from the take's SpinKick data vector as a left or right sliding bar, a flipped
 * arrow and a newton-metre label. PreparePlayback scans the vector for its largest value to set
 * m_PeakForce. PlaybackPositionChanged then finds the sample at the playback time, converts it to
 * newton-metres with the sign inverted, and sizes one bar as a fraction of that peak. Reset sets
 * the peak back to zero and hides the elements, so PreparePlayback has to run again before any bar
 * or label is updated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Common;
using TelnoRen.Model.DataComputation;
using TelnoRen.Model.Interfaces;
using TelnoRen.Present.GUI.Resources.Compare;
using TelnoRen.ViewModel;
using TimeSpan=System.TimeSpan;
using System.Windows.Controls.Primitives;
using TelnoRen.Common.Units;
using Rectangle =  System.Windows.Shapes.Rectangle;

namespace TelnoRen.Present.GUI.UserControls.DataBoxes
{
    /// <summary>
    /// Interaction logic for AccelerationBox.xaml
    /// </summary>
    public partial class AccelerationBox
    {
        double m_PeakForce = 0.0;
        readonly RotateTransform m_RotateTransform = new RotateTransform(0);
        /// <summary>
        /// Peak time in milliseconds minus 3000 ms; for example, a peak at 3250 ms stores 250.
        /// </summary>
        double m_PeakForceTiming = 0;   //Timing of PeakForce

        TimeSpan m_StartTime;
        /// <summary>
        /// Fixed end of the lookup window. For playback times past the last sample in the window,
        /// the last sample keeps being shown.
        /// </summary>
        readonly TimeSpan _endTime = TimeSpan.FromMilliseconds(4000);

        public AccelerationBox()
        {
            InitializeComponent();

            DataBoxType = DataBoxType.Acceleration;
        }


        public override Grid ContentPage
        {
            get { return ContentGrid; }
        }

        public override Grid InfoPage
        {
            get { return InfoGrid; }
        }

        public override void PlaybackPositionChanged(TimeSpan time)
        {
            // The lookup window runs from m_StartTime to the fixed 4000 ms end, and an empty
            // window leaves the display unchanged.
            var interval = CurrentTakeAnalysis.DataView.SpinKick.SpinKick.GetInterval(new TimeInterval(m_StartTime, _endTime));
            if (interval.Count == 0)
                return;
            interval.GetIndexOfFirstAfter(m_StartTime);
            var lastIndex = interval.Count - 1;
            var index = interval.GetIndexOfFirstAfter(time);
            // A result of -1 falls back to the last sample in the window.
            if (index == -1)
                index = lastIndex;
            var dataInfo = interval[index];
            // A unit that cannot convert to torque throws, which stops the update at this playback
            // position.
            if (!SIUnits.IsCompatible(dataInfo.Unit, SIUnitTypes.Torque))
                throw new Exception("Expected Samples that were possible to convert to Newtonmeters (torque), but got " + dataInfo.Unit);
            // The raw value is negated before conversion, so a sample of 40 Nm becomes -40 Nm and
            // takes the right-bar branch.
            var torque = SITorque.FromNewtonmeters(SIUnits.ToNewtonmeter(-dataInfo.Value, dataInfo.Unit));

            // This guards the division by m_PeakForce. While the peak is zero, no bar, arrow or
            // label changes.
            if (Math.Abs(m_PeakForce) > 0)
            {
                if (torque.Newtonmeters > 0)
                {
                    var grp = new TransformGroup();
                    // The width scales linearly. For example, with a 200 px track, a peak of 50
                    // and a torque of 25, the bar is 200/50*25 = 100 px.
                    SlideLeftRectangle.Width = LeftRectangle.ActualWidth / m_PeakForce * torque.Newtonmeters;
                    SlideRightRectangle.Width = 0;
                    // Mirroring before the -90 rotation points the arrow the opposite way from the
                    // unmirrored arrow in the other branch.
                    grp.Children.Add(new ScaleTransform(1, -1));
                    grp.Children.Add(new RotateTransform(-90));
                    AccelerationArrow.RenderTransform = grp;
                }
                else
                {
                    var grp = new TransformGroup();
                    grp.Children.Add(new ScaleTransform(1, 1));
                    grp.Children.Add(new RotateTransform(-90));
                    AccelerationArrow.RenderTransform = grp;
                    // Torque is negative here, so Abs keeps the width positive.
                    SlideRightRectangle.Width = Math.Abs(RightRectangle.ActualWidth / m_PeakForce * torque.Newtonmeters);
                    SlideLeftRectangle.Width = 0;
                }
                // Negating again shows the raw sign. For example, a torque of -39.6 rounds to -40
                // and displays "40 Nm".
                DataLabel.Content = string.Format("{0:0}", (-1 * Math.Round(torque.Newtonmeters))) + " Nm";
            }
        }

        public override void PreparePlayback()
        {
            /* This finds and sets max force and timing.
            */
            var dataVector = CurrentTakeAnalysis.DataView.SpinKick.SpinKick;
            for (int i = 0; i < dataVector.Elements.Count - 1; i++)
            {
                var el = dataVector.Elements[i];
                // A value must be strictly greater than the peak, so ties keep the earliest
                // sample. The peak starts at 0, so only positive values are recorded, and a second
                // call without Reset keeps the earlier maximum.
                if (el.Value > m_PeakForce)
                {
                    m_PeakForce = dataVector.Elements[i].Value;
                    m_PeakForceTiming =(dataVector.Get(i).Time - TimeSpan.FromMilliseconds(3000)).TotalMilliseconds;
                }
            }
        }

        /// <summary>
        /// Returns false when there is no analysis, no data view, or force plate data that is not
        /// flagged OK.
        /// </summary>
        protected override bool IsDataOK()
        {
            return
                CurrentTakeAnalysis != null && CurrentTakeAnalysis.DataView != null &&
                CurrentTakeAnalysis.DataView.IsForcePlateOK;
        }

        public override void Reset()
        {
            m_PeakForceTiming = 0;
            m_PeakForce = 0;
            ChangeElementVisibility(Visibility.Hidden);
            RightFillRectangle.RenderTransform = new RotateTransform(0);
            LeftFillRectangle.RenderTransform = new RotateTransform(0);
            PathGrid.Children.Clear();
        }

        private void ChangeElementVisibility(Visibility visibility)
        {
            AccelerateBorder.Visibility = visibility;
            TorqueIndicatorBorder.Visibility = visibility;

            RightArrow.Visibility = visibility;
            LeftArrow.Visibility = visibility;


            ForceDescriptionLabel.Visibility = visibility;
            CurrentForceLabel.Visibility = visibility;

            ClubSpeedLabel.Visibility = visibility;

            MaxForceLabel.Visibility = visibility;
            MaxForceTimingLabel.Visibility = visibility;

            TakeAwayLabel.Visibility = visibility;
            DownSwingLabel.Visibility = visibility;
            FollowThroughLabel.Visibility = visibility;

            TakeAwayRectangle.Visibility = visibility;
            DownSwingRectangle.Visibility = visibility;
            FollowThruRectangle.Visibility = visibility;

            // The marker is hidden whatever visibility is passed in.
            MaxForceMarker.Visibility = Visibility.Hidden;
             }
    }
}
