/*
 * Displays a progress bar that glides to each new Value instead of jumping there. Setting Value
 * runs the registered change callback, which hands off to the instance method of the same name.
 * That method builds a one-off storyboard animating the inner progress element's
 * ProgressBar.ValueProperty toward the new value over AnimationDuration seconds. Value itself
 * changes at once; only the inner bar's shown value moves gradually.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Controls
{
    /// <summary>
    /// Interaction logic for AnimatedProgressBar.xaml
    /// </summary>
    public partial class AnimatedProgressBar : UserControl
    {
        public static readonly DependencyProperty ValueProperty = For<AnimatedProgressBar>.Register(
            c => c.Value,
            defaultValue: default(double),
            ValueChanged);

        /// <summary>
        /// Measured in seconds, because it is passed to TimeSpan.FromSeconds; the default 0.2 makes
        /// each change take a fifth of a second.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty = For<AnimatedProgressBar>.Register(
            c => c.AnimationDuration,
            defaultValue: 0.2);

        public AnimatedProgressBar()
        {
            InitializeComponent();
        }

        public double Value
        {
            get { return (double)(GetValue(ValueProperty) ?? 0.0d); }
            set { SetValue(ValueProperty, value); }
        }

        public double AnimationDuration
        {
            get { return (double)(GetValue(AnimationDurationProperty) ?? 0.0d); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        public static void ValueChanged(AnimatedProgressBar control, DependencyPropertyChangedEventArgs<double> args)
        {
            control.ValueChanged();
        }

        private void ValueChanged()
        {
            // No From is set, so the animation starts from whatever the bar shows now, even
            // partway through an earlier animation. A new Value therefore redirects the bar
            // smoothly instead of restarting it, and a duration of 0 makes it jump straight to the
            // target.
            var animation = new DoubleAnimation
            {
                To = Value,
                Duration = new Duration(TimeSpan.FromSeconds(AnimationDuration))
            };

            Storyboard.SetTarget(animation, progress);
            Storyboard.SetTargetProperty(animation, new PropertyPath(ProgressBar.ValueProperty));

            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            storyboard.Begin();
        }
    }
}
