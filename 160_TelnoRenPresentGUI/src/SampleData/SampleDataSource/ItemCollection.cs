/*
 * An observable list of sample items that raises change notifications when it is edited.
 */
namespace TelnoRen.Present.GUI.SampleData.SampleDataSource
{
    public class ItemCollection : System.Collections.ObjectModel.ObservableCollection<Item>
    {
    }
}
