// Stand-in for Microsoft.Xaml.Behaviors.Wpf: the actions of one trigger; an action added to an attached trigger is attached too.
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public sealed class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        private readonly TriggerBase _owner;

        internal TriggerActionCollection(TriggerBase owner)
        {
            _owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private TriggerActionCollection()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (TriggerAction action in e.OldItems)
                    action.Detach();
            if (e.NewItems != null && _owner.AssociatedObject != null)
                foreach (TriggerAction action in e.NewItems)
                    action.Attach(_owner.AssociatedObject);
        }
    }
}
