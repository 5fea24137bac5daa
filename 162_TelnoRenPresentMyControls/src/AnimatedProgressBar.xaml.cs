/*
 * Animates an inner progress element toward a bound percentage instead of jumping straight to it.
 * Setting Value fires the static change callback, which passes control to the instance method.
 * That method builds a one-off storyboard that moves the `progress` element's RangeBase.Value to
 * the new Value over AnimationDuration seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace TelnoRen.Present.MyControls
{
    /// <summary>
    /// Interaction logic for AnimatedProgressBar.xaml
    /// </summary>
    public partial class AnimatedProgressBar : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(AnimatedProgressBar), new PropertyMetadata((Double)0.0, new PropertyChangedCallback(ValueChanged)));
        /// <summary>
        /// Read only when Value changes, so editing it affects the next animation, not one already
        /// running.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.Register("AnimationDuration", typeof(double), typeof(AnimatedProgressBar), new PropertyMetadata(0.20));

        /// <summary>
        /// The percentage value indicating how much the progress bar is filled
        /// </summary>
        public Double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        /// <summary>
        /// The length of time the progress bar animation takes in seconds
        /// </summary>
        public Double AnimationDuration { get { return (double)GetValue(AnimationDurationProperty); } set { SetValue(AnimationDurationProperty, value); } }

        public AnimatedProgressBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast holds because this callback is registered only on this control type.
        /// </summary>
        public static void ValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var bar = (AnimatedProgressBar)sender;
            bar.ValueChanged();
        }

        private void ValueChanged()
        {
            // With no From, each animation starts at whatever the bar currently shows, even
            // mid-animation; for example, 40 to 80 takes 0.2 seconds by default.
            var anim = new DoubleAnimation { To = Value, Duration = new Duration(TimeSpan.FromSeconds(AnimationDuration)) };
            Storyboard.SetTarget(anim, progress);
            Storyboard.SetTargetProperty(anim, new PropertyPath(RangeBase.ValueProperty));
            new Storyboard
            {
                Children = { anim }
            }.Begin();
        }
    }
}
