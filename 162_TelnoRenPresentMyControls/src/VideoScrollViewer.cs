/*
 * A ScrollViewer whose horizontal position can be animated: a registered double dependency
 * property passes every change on to ScrollToHorizontalOffset, which gives a storyboard something
 * it can drive. AnimateScroll builds two four-second animations on that property and starts them
 * unless a scroll is already running. The _isScrolling flag set there is cleared when the
 * storyboard completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.MyControls
{
    class VideoScrollViewer : ScrollViewer
    {
        private readonly Duration _animationDuration = new Duration(new TimeSpan(0, 0, 0, 4));
        private const double _accelerationDecelerationRatio = 0.25;
        private bool _isScrolling;
        private Storyboard _story;
        public enum Direction
        {
            Left,
            Right
        }
        /// <summary>
        /// Registered under the name HorizontalScrollProperty, the same path the storyboard
        /// animations target; the callback runs only on changes, so the default 0.0 is never passed
        /// on.
        /// </summary>
        public static DependencyProperty dp = DependencyProperty.Register(
        "HorizontalScrollProperty",
        typeof(double),
        typeof(VideoScrollViewer),
        new
        PropertyMetadata(0.0d, new PropertyChangedCallback(IsScrollPropertyChanged)));
        public static void IsScrollPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            double prop = (double)e.NewValue;
            (( VideoScrollViewer)d).ScrollToHorizontalOffset(prop);
        }

        public void AnimateScroll(Direction direction)
        {
            _story = new Storyboard();
            var animation1 = new DoubleAnimation();
            var animation2 = new DoubleAnimation();

            // Right moves by half a viewport width and then by a full width: offset 300 with width
            // 800 gives targets 700 and 1100. Left subtracts the same amounts.
            if (direction.Equals(Direction.Right))
            {
                animation1.To = HorizontalOffset + ActualWidth / 2;
                animation1.From = HorizontalOffset;

                animation2.To = HorizontalOffset + ActualWidth;

            }

            else
            {

                animation1.To = HorizontalOffset - ActualWidth / 2;
                animation1.From = HorizontalOffset;

                animation2.To = HorizontalOffset - ActualWidth;

            }
            animation1.Duration = _animationDuration;
            animation1.FillBehavior = FillBehavior.HoldEnd;
            animation1.AccelerationRatio = _accelerationDecelerationRatio;


            // animation1 speeds up over its first quarter and animation2 slows down over its last
            // quarter; neither sets BeginTime, so both start together.
            animation2.DecelerationRatio = _accelerationDecelerationRatio;
            animation2.Duration = _animationDuration;
            animation2.FillBehavior = FillBehavior.HoldEnd;

            Storyboard.SetTargetProperty(animation1, new PropertyPath("HorizontalScrollProperty"));
            Storyboard.SetTargetProperty(animation2, new PropertyPath("HorizontalScrollProperty"));

            _story.Children.Add(animation1);
            _story.Children.Add(animation2);
            _story.Completed +=_story_Completed;
            // While a scroll is running, the call returns here without starting the new
            // storyboard.
            if (_isScrolling) return;
            _story.Begin(this);
            _isScrolling = true;

        }

        private void _story_Completed(object sender, EventArgs e)
        {
            _isScrolling = false;
            _story.Completed -= _story_Completed;
        }
    }
}
