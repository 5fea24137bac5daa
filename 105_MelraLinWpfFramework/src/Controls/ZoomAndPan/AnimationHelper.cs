using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace MelraLin.WpfFramework.Controls.ZoomAndPan;

/// <summary>
/// Helper class to run animations on UIElement.Layout tranform properties.
/// </summary>
public static class AnimationHelper
{
    /// <summary>
    /// Start the specified animation running on the specified property with the specified
    /// Duration, target and source values. Assume autoreverse=false and repeatbehavior=1x.
    /// </summary>
    public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds)
    {
        StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
    }


    /// <summary>
    /// Start the specified animation running on the specified property with the specified
    /// Duration, target and source values. Assume autoreverse=false and repeatbehavior=1x.
    /// </summary>
    public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds, EventHandler completedEvent)
    {
        // GetValue returns object. A null result starts the animation from 0, while a non-double
        // value makes the cast throw.
        double fromValue = (double?)animatableElement.GetValue(dependencyProperty) ?? 0.0;

        DoubleAnimation doubleAnimation = new DoubleAnimation
                                          {
                                              From = fromValue,
                                              To = toValue
                                          };
        doubleAnimation.Duration = TimeSpan.FromSeconds(animationDurationSeconds);
        DoubleAnimation doubleAnimation2 = doubleAnimation;

        doubleAnimation2.Completed += (sender, e) =>
                                      {
                                          // Reading the property during completion returns the
                                          // animated end value. Storing it as the local value
                                          // keeps the element there once the animation is removed.
                                          animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));
                                          // Removes the animation clock so later local writes to
                                          // the property take effect.
                                          CancelAnimation(animatableElement, dependencyProperty);
                                          completedEvent?.Invoke(sender, e);
                                      };

        animatableElement.BeginAnimation(dependencyProperty, doubleAnimation2);
    }

    /// <summary>
    /// Cancel a current running animation. The element will be left in the position it was during the animation.
    /// </summary>
    public static void CancelAnimation(UIElement animatableElement, DependencyProperty dependencyProperty)
    {
        // Passing null detaches any animation on the property. The property then shows its
        // non-animated value.
        animatableElement.BeginAnimation(dependencyProperty, null);
    }
}
