// Stand-in for Microsoft.Xaml.Behaviors.Wpf: the triggers of one element; adding attaches, removing detaches.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public sealed class TriggerCollection : FreezableCollection<TriggerBase>
    {
        private readonly DependencyObject _owner;
        private readonly List<TriggerBase> _attached = new List<TriggerBase>();

        internal TriggerCollection(DependencyObject owner)
        {
            _owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private TriggerCollection()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Detach what left the collection, attach what joined it.
            foreach (var trigger in _attached.ToArray())
            {
                if (!Contains(trigger))
                {
                    trigger.Detach();
                    _attached.Remove(trigger);
                }
            }
            foreach (var trigger in this)
            {
                if (!_attached.Contains(trigger))
                {
                    _attached.Add(trigger);
                    trigger.Attach(_owner);
                }
            }
        }
    }
}
