// Stand-in for System.Windows.Interactivity (Blend SDK): triggers attached to one element.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    public sealed class TriggerCollection : Collection<TriggerBase>
    {
        private readonly DependencyObject _associatedObject;

        internal TriggerCollection(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
        }

        protected override void InsertItem(int index, TriggerBase item)
        {
            base.InsertItem(index, item);
            item.Attach(_associatedObject);
        }

        protected override void SetItem(int index, TriggerBase item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            item.Attach(_associatedObject);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (TriggerBase trigger in this)
                trigger.Detach();
            base.ClearItems();
        }
    }
}
