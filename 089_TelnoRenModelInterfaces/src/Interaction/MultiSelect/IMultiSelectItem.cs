namespace TelnoRen.Model.Interfaces.Interaction.MultiSelect;

/// <summary>
/// Interface for items that can be multi-selected in a collection.
/// </summary>
public interface IMultiSelectItem
{
    /// <summary>
    /// Gets a value indicating whether this item is currently selected.
    /// </summary>
    bool IsSelected { get; }
}
