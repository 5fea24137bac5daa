/*
 * Lets a window, through an attached bool, move keyboard focus to the next focusable element in
 * tab order when it loads. Setting the property to true hooks the element's Loaded event, and
 * setting it to false unhooks it. The handler then asks the element itself for a Next traversal.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Behaviors
{
    /// <summary>
    /// Attachable Dependency Object for setting initial focus
    /// </summary>
    public sealed class FocusFirstElementBehavior : AttachableForStyleBehavior<Window, FocusFirstElementBehavior>
    {
        public static readonly DependencyProperty FocusFirstElementProperty = 
                            DependencyProperty.RegisterAttached("FocusFirstElement"
                                                              , typeof(bool) 
                                                              , typeof(FocusFirstElementBehavior)
                                                              , new PropertyMetadata(false, OnFocusFirstElementPropertyChanged));

        #region Properties

        public static bool GetFocusFirstElement(FrameworkElement control) { return (bool)control.GetValue(FocusFirstElementProperty); }
        public static void SetFocusFirstElement(FrameworkElement control, bool value) { control.SetValue(FocusFirstElementProperty, value); }

        /// <summary>
        /// Objects that are not a FrameworkElement are ignored. WPF raises this callback only when
        /// the value actually changes, so setting true again does not add the handler twice.
        /// </summary>
        private static void OnFocusFirstElementPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var control = dependencyObject as FrameworkElement;

            if (control != null)
            {
                if (args.NewValue is bool focusFirstElement)
                {
                    if (focusFirstElement)
                    {
                        control.Loaded += frameworkElement_OnLoaded;
                    }
                    else
                    {
                        control.Loaded -= frameworkElement_OnLoaded;
                    }
                }
            }
        }
        #endregion //Properties

        #region Methods

        /// <summary>
        /// Loaded can fire again if the element is added to the tree again, and focus is moved each
        /// time.
        /// </summary>
        private static void frameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement frameworkElement)
            {
                MoveFocus(frameworkElement);
            }
        }

        /// <summary>
        /// Starting from the element itself, Next picks the first focusable element after it in tab
        /// order. The returned flag, which tells whether focus moved, is ignored by the Loaded
        /// handler.
        /// </summary>
        private static bool MoveFocus(FrameworkElement frameworkElement) { return frameworkElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)); }

        #endregion //Methods
    }
}
