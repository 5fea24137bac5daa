using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace TelnoRen.Model.Interfaces.Interaction.MultiSelect;

/// <summary>
/// Interface for managing multi-select operations with type safety.
/// </summary>
public interface IMultiSelectManager<T>
{
    /// <summary>
    /// Gets the currently selected members.
    /// If multiple members are selected, the first member is the primary one.
    /// </summary>
    /// <returns>Readonly list of selected members</returns>
    ReadOnlyObservableCollection<T> SelectedItems { get; }

    /// <summary>
    /// Gets the last selected member.
    /// This is the last selected member in the <see cref="SelectedItems"/> collection.
    /// </summary>
    T LastSelectedItem { get; }


    /// <summary>
    /// Event that is triggered when the selection changes.
    /// </summary>
    event NotifyCollectionChangedEventHandler? SelectionChanged;

    /// <summary>
    /// Selects an item and deselects all others.
    /// </summary>
    void SelectItem(T item);

    /// <summary>
    /// Toggles the selection of an item.
    /// If the item is selected, it will be deselected; otherwise, it will be selected.
    /// This is useful for multi-select scenarios where the user can click to toggle selection.
    /// </summary>
    void ToggleItemSelection(T item);

    /// <summary>
    /// Selects a range of items.
    /// </summary>
    void SelectRange(T fromItem, T toItem, IEnumerable<T> availableItems);

    /// <summary>
    /// Clears all selections.
    /// </summary>
    void ClearAllSelections();

    /// <summary>
    /// Selects all items in the collection.
    /// This method will clear existing selections and select all provided items.
    /// </summary>
    /// <param name="items">Collection of items to select</param>
    void SelectAll(IEnumerable<T> items);
}
