// Stand-in for Microsoft.Xaml.Behaviors.Wpf: runs its actions when the bound value becomes equal to Value
// (compared as text when the types differ, as XAML gives Value as a string).
using System;
using System.Globalization;
using System.Windows;

namespace Microsoft.Xaml.Behaviors.Core
{
    /// <summary>
    /// Only equality is tested here; the library's DataTrigger also has a Comparison property for
    /// not-equal, less-than and greater-than conditions.
    /// </summary>
    public class DataTrigger : TriggerBase
    {
        public static readonly DependencyProperty BindingProperty = DependencyProperty.Register(
            "Binding", typeof(object), typeof(DataTrigger), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(DataTrigger), new PropertyMetadata(null, OnChanged));

        public object Binding
        {
            get { return GetValue(BindingProperty); }
            set { SetValue(BindingProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override void OnAttached()
        {
            Evaluate();
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataTrigger)d).Evaluate();
        }

        private void Evaluate()
        {
            if (AssociatedObject != null && Matches(Binding, Value))
                InvokeActions(Binding);
        }

        private static bool Matches(object left, object right)
        {
            if (Equals(left, right))
                return true;
            if (left == null || right == null)
                return false;
            return string.Equals(Convert.ToString(left, CultureInfo.InvariantCulture), Convert.ToString(right, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }
    }
}
