// Stand-in for System.Windows.Interactivity (Blend SDK): the actions of one trigger.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    public sealed class TriggerActionCollection : Collection<TriggerAction>
    {
        private readonly TriggerBase _owner;

        internal TriggerActionCollection(TriggerBase owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, TriggerAction item)
        {
            // An action already held by another trigger is not refused here, as it is in the SDK.
            base.InsertItem(index, item);
            if (_owner.AssociatedObject != null)
                item.Attach(_owner.AssociatedObject);
        }

        protected override void SetItem(int index, TriggerAction item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            if (_owner.AssociatedObject != null)
                item.Attach(_owner.AssociatedObject);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }
    }
}
