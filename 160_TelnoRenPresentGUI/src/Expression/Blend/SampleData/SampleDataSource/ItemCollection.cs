/*
 * Observable list of sample items that adds nothing to ObservableCollection.
 */
using System.Collections.ObjectModel;

namespace Expression.Blend.SampleData.SampleDataSource
{
    internal class ItemCollection : ObservableCollection<Item>
    {
        public ItemCollection()
        {
        }
    }
}
