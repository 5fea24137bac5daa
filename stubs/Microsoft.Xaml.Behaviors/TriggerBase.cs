// Stand-in for Microsoft.Xaml.Behaviors.Wpf: a trigger runs its actions on its element.
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors
{
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

        protected TriggerBase()
        {
            // Held as a property value so the actions get this trigger (and through it the element) as inheritance context.
            SetValue(ActionsPropertyKey, new TriggerActionCollection(this));
        }

        public DependencyObject AssociatedObject { get; private set; }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsPropertyKey.DependencyProperty);

        internal void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = associatedObject;
            foreach (TriggerAction action in Actions)
                action.Attach(associatedObject);
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            foreach (TriggerAction action in Actions)
                action.Detach();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// Unlike the library, no PreviewInvoke event is raised first, so nothing can cancel the
        /// actions.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
                action.CallInvoke(parameter);
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)System.Activator.CreateInstance(GetType());
        }
    }
}
