// Stand-in for Microsoft.Expression.Interactions (Blend SDK): moves the nearest element that
// defines the named visual state into that state.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace Microsoft.Expression.Interactivity.Core
{
    /// <summary>
    /// The Blend SDK class derives from TargetedTriggerAction and can be aimed through TargetName
    /// or TargetObject; this one always searches up from its own element.
    /// </summary>
    public class GoToStateAction : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty StateNameProperty = DependencyProperty.Register(
            "StateName", typeof(string), typeof(GoToStateAction), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty UseTransitionsProperty = DependencyProperty.Register(
            "UseTransitions", typeof(bool), typeof(GoToStateAction), new PropertyMetadata(true));

        public string StateName
        {
            get { return (string)GetValue(StateNameProperty); }
            set { SetValue(StateNameProperty, value); }
        }

        public bool UseTransitions
        {
            get { return (bool)GetValue(UseTransitionsProperty); }
            set { SetValue(UseTransitionsProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            if (string.IsNullOrEmpty(StateName))
                return;
            // Walk up from the element to the first one whose own state groups, or whose
            // template root's state groups, hold the state.
            for (DependencyObject current = AssociatedObject; current != null; current = Parent(current))
            {
                if (current is Control control && VisualTreeHelper.GetChildrenCount(control) > 0
                    && VisualTreeHelper.GetChild(control, 0) is FrameworkElement templateRoot && HasState(templateRoot))
                {
                    VisualStateManager.GoToState(control, StateName, UseTransitions);
                    return;
                }
                if (current is FrameworkElement element && HasState(element))
                {
                    VisualStateManager.GoToElementState(element, StateName, UseTransitions);
                    return;
                }
            }
        }

        private bool HasState(FrameworkElement element)
        {
            var groups = VisualStateManager.GetVisualStateGroups(element);
            return groups != null && groups.OfType<VisualStateGroup>().Any(g => g.States.OfType<VisualState>().Any(s => s.Name == StateName));
        }

        private static DependencyObject Parent(DependencyObject current)
        {
            if (current is FrameworkElement element && element.Parent != null)
                return element.Parent;
            return current is Visual ? VisualTreeHelper.GetParent(current) : null;
        }
    }
}
