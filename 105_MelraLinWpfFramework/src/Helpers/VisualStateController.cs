/*
 * Provides an attached string State property. When its value changes on a FrameworkElement,
 * VisualStateManager moves the element to the named state with transitions. GoToState turns blank
 * names, unknown states and exceptions into false and logs at debug level.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MotionCatalyst.Logging;

namespace MelraLin.WpfFramework.Helpers
{
    public sealed class VisualStateController
    {
        public static readonly DependencyProperty StateProperty
            = DependencyProperty
                .RegisterAttached("State", 
                    typeof(string),
                    typeof(VisualStateController),
                    new PropertyMetadata(StateChanged));

        public static string GetState(DependencyObject target)
        {
            // Returns null when no string value is set.
            return target.GetValue(StateProperty) as string;
        }

        public static void SetState(DependencyObject target, object value)
        {
            target.SetValue(StateProperty, value);
        }

        public static bool GoToState(FrameworkElement element, string stateName)
        {
            try
            {
                // Blank names return false without a log entry; StateChanged then logs the
                // failure.
                if (string.IsNullOrWhiteSpace(stateName))
                    return false;

                // The final argument makes the state change play its transitions.
                bool success = VisualStateManager.GoToState(element, stateName, true);
                if (!success)
                {
                    Log.Present.Debug($"Unable to go to state {stateName}");
                }

                return success;
            }
            catch (Exception ex)
            {
                Log.Present.Debug(ex, $"Failed to go to state {stateName}");
                return false;
            }
        }

        /// <summary>
        /// The changed callback runs only when the value actually changes, so setting the same name
        /// twice does not re-enter the state. Clearing the value passes null and is logged as a
        /// failure.
        /// </summary>
        private static void StateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not FrameworkElements are ignored silently.
            if (d is not FrameworkElement element)
                return;

            if (!GoToState(element, e.NewValue as string))
            {
                Log.Present.Debug($"Failed to change visual state on on: {d} to: {e.NewValue as string}");
            }
        }
    }
}
