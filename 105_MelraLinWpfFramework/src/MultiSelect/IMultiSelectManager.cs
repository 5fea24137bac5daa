using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MelraLin.WpfFramework.MultiSelect;

/// <summary>
/// Interface for managing multi-selection of items with range selection support
/// </summary>
/// <typeparam name="T">The type of items being managed for selection</typeparam>
public interface IMultiSelectManager<T>
{
    /// <summary>
    /// Gets the read-only observable collection of currently selected items
    /// </summary>
    ReadOnlyObservableCollection<T> SelectedItems { get; }

    /// <summary>
    /// Gets the most recently selected item, used as the anchor for range selection
    /// </summary>
    T LastSelectedItem { get; }

    /// <summary>
    /// Occurs when the selection changes
    /// </summary>
    event NotifyCollectionChangedEventHandler SelectionChanged;

    /// <summary>
    /// Selects a single item, clearing all other selections
    /// </summary>
    /// <param name="item">The item to select</param>
    void SelectItem(T item);

    /// <summary>
    /// Toggles the selection state of an item (useful for Ctrl+Click)
    /// </summary>
    /// <param name="item">The item to toggle</param>
    void ToggleItemSelection(T item);

    /// <summary>
    /// Selects a range of items between the anchor item and the specified item (useful for Shift+Click)
    /// </summary>
    /// <param name="fromItem">The range anchor point</param>
    /// <param name="toItem">The target item for selection</param>
    /// <param name="availableItems">Items available for selection</param>
    void SelectRange(T fromItem, T toItem, IEnumerable<T> availableItems);

    /// <summary>
    /// Clears all item selections
    /// </summary>
    void ClearAllSelections();

    /// <summary>
    /// Selects all items in the manager
    /// </summary>
    void SelectAll(IEnumerable<T> items);
}
