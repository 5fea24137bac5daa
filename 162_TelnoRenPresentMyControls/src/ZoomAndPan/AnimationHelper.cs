namespace TelnoRen.Present.MyControls.ZoomAndPan {
    #region Using Directives

using System;
using System.Windows;
using System.Windows.Media.Animation;

    #endregion Using Directives

    /// <summary>
    /// Animates a double-valued dependency property from its current value. The property must hold
    /// a double, or the cast of its current value throws. When the animation finishes, the final
    /// value stays as a plain local value that can be set again.
    /// </summary>
    public static class AnimationHelper {
        #region Public Methods

        /// <summary>
        /// Animates that specified dependency property on the specified animatableElement from its current value to the
        /// specified toValue.
        /// </summary>
        /// <param name="animatableElement">The element that owns the animation.</param>
        /// <param name="dependencyProperty">The property to animate.</param>
        /// <param name="toValue">To value.</param>
        /// <param name="animationDurationSeconds">The animation duration (seconds).</param>
        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue,
                                          double animationDurationSeconds) {
            // This overload adds no completion callback.
            StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
        }

        /// <summary>
        /// Animates that specified dependency property on the specified animatableElement from its current value to the
        /// specified toValue.
        /// </summary>
        /// <param name="animatableElement">The element that owns the animation.</param>
        /// <param name="dependencyProperty">The property to animate.</param>
        /// <param name="toValue">To value.</param>
        /// <param name="animationDurationSeconds">The animation duration (seconds).</param>
        /// <param name="completedEvent">The event that will be fired after the animation has completed.</param>
        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue,
                                          double animationDurationSeconds, EventHandler completedEvent) {
            // Get the current value
            var fromValue = (double) animatableElement.GetValue(dependencyProperty);

            // Create the animation
            var animation = new DoubleAnimation {
                From = fromValue,
                To = toValue,
                Duration = TimeSpan.FromSeconds(animationDurationSeconds)
            };

            // The order matters. The animated value is first copied into the local value, and only
            // then is the animation removed. Removing it first would make the property snap back
            // to its value from before the animation.
            animation.Completed += (sender, e) => {
                                       // Setting local value equal to animation value
                                       animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));

                                       // Cancelling animation to release local value control
                                       CancelAnimation(animatableElement, dependencyProperty);

                                       // If an event was passed, it executes the event
                                       if (completedEvent != null) {
                                           // The callback runs after the final value is fixed and
                                           // the animation removed, so it can set the property
                                           // freely.
                                           completedEvent(sender, e);
                                       }
                                   };

            // Start the animation
            animatableElement.BeginAnimation(dependencyProperty, animation);
        }

        /// <summary>
        /// Cancel the animation for the specified dependency property.
        /// </summary>
        /// <param name="animatableElement">The element that owns the animation.</param>
        /// <param name="dependencyProperty">The property to animate.</param>
        public static void CancelAnimation(UIElement animatableElement, DependencyProperty dependencyProperty) {
            // A null animation removes the clock, so the property's base value shows again.
            animatableElement.BeginAnimation(dependencyProperty, null);
        }

        #endregion Public Methods
    }
}
