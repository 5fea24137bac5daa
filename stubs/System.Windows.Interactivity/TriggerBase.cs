// Stand-in for System.Windows.Interactivity (Blend SDK): a trigger runs its actions on its element.
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    [ContentProperty("Actions")]
    public abstract class TriggerBase : DependencyObject
    {
        protected TriggerBase()
        {
            Actions = new TriggerActionCollection(this);
        }

        public DependencyObject AssociatedObject { get; private set; }

        public TriggerActionCollection Actions { get; }

        internal void Attach(DependencyObject associatedObject)
        {
            // Attaching to a second object is not refused here; the SDK throws.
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

        protected void InvokeActions(object parameter)
        {
            foreach (TriggerAction action in Actions)
                action.CallInvoke(parameter);
        }
    }
}
