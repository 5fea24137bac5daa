/*
 * Makes a ProgressBar glide to each new Value instead of jumping. On every ValueChanged the
 * behavior animates ValueProperty from the old value to the new one, reusing a single
 * DoubleAnimation. With FillBehavior.Stop, the bar falls back to its local value when the
 * animation ends, and that value already equals the target. The _isAnimating flag is cleared by
 * Completed, and while it is set further changes do not start a new animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using MelraLin.WpfFramework.Helpers;
using Microsoft.Xaml.Behaviors;

namespace MelraLin.WpfFramework.Behaviors
{
    public sealed class ProgressBarAnimateBehavior : Behavior<ProgressBar>
    {
        public static readonly DependencyProperty AnimationTimeProperty = For<ProgressBarAnimateBehavior>.Register(v => v.AnimationTime, TimeSpan.FromMilliseconds(300), OnAnimationTimeChanged);

        private bool _isAnimating;

        private DoubleAnimation _doubleAnimation;

        public TimeSpan AnimationTime
        {
            // A null value reads as TimeSpan.Zero; the registered default is 300 ms.
            get => (TimeSpan) (GetValue(AnimationTimeProperty) ?? TimeSpan.Zero);
            set => SetValue(AnimationTimeProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.ValueChanged += HandleValueChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.ValueChanged -= HandleValueChanged;
        }

        private static void OnAnimationTimeChanged(ProgressBarAnimateBehavior arg1, DependencyPropertyChangedEventArgs<TimeSpan> arg2) => arg1.OnAnimationTimeChanged(arg2.NewValue);

        private void OnAnimationTimeChanged(TimeSpan newValue)
        {
            if (_doubleAnimation != null)
            {
                _doubleAnimation.Duration = newValue;
            }
        }

        private void HandleCompleted(object sender, EventArgs e)
        {
            _isAnimating = false;
        }

        private void HandleValueChanged(object sender,RoutedPropertyChangedEventArgs<double> e)
        {
            if (_isAnimating)
            {
                return;
            }

            _isAnimating = true;

            if (_doubleAnimation == null)
            {
                // For example, a change from 20 to 60 animates 20→60 over 300 ms by default.
                _doubleAnimation = new DoubleAnimation(e.OldValue, e.NewValue, new Duration(AnimationTime), FillBehavior.Stop);
                _doubleAnimation.Completed += HandleCompleted;
            }
            else
            {
                _doubleAnimation.From = e.OldValue;
                _doubleAnimation.To = e.NewValue;
            }

            ((ProgressBar) sender).BeginAnimation(RangeBase.ValueProperty, _doubleAnimation);
            // The changed event is marked handled so it does not route further.
            e.Handled = true;
        }
    }
}
