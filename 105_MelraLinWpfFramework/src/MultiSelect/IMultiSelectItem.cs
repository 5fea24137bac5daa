namespace MelraLin.WpfFramework.MultiSelect;

/// <summary>
/// Interface for items that support multi-selection
/// </summary>
public interface IMultiSelectItem
{
    /// <summary>
    /// Gets a value indicating whether this item is currently selected
    /// </summary>
    bool IsSelected { get; }
}
