// Stand-in for Microsoft.Xaml.Behaviors.Wpf: moves the target element (TargetObject, else the nearest element up
// from the trigger's element that defines the named visual state) into that state.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Xaml.Behaviors.Core
{
    /// <summary>
    /// The library class derives from TargetedTriggerAction and also accepts TargetName; this stub
    /// has only TargetObject, and without one it starts from the trigger's element.
    /// </summary>
    public class GoToStateAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty StateNameProperty = DependencyProperty.Register(
            "StateName", typeof(string), typeof(GoToStateAction), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty UseTransitionsProperty = DependencyProperty.Register(
            "UseTransitions", typeof(bool), typeof(GoToStateAction), new PropertyMetadata(true));

        public static readonly DependencyProperty TargetObjectProperty = DependencyProperty.Register(
            "TargetObject", typeof(object), typeof(GoToStateAction), new PropertyMetadata(null));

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

        public object TargetObject
        {
            get { return GetValue(TargetObjectProperty); }
            set { SetValue(TargetObjectProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            if (string.IsNullOrEmpty(StateName))
                return;
            var start = TargetObject as DependencyObject ?? AssociatedObject;
            // Walk up from the element to the first one whose own state groups, or whose
            // template root's (a user control's content's) state groups, hold the state.
            for (DependencyObject current = start; current != null; current = Parent(current))
            {
                if (current is UserControl userControl && userControl.Content is FrameworkElement content && HasState(content))
                {
                    VisualStateManager.GoToState(userControl, StateName, UseTransitions);
                    return;
                }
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
