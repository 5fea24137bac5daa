namespace TelnoRen.Model.Interfaces.Interaction.DragDrop;

/// <summary>
/// Interface that can be implemented by the DataContext of a control (like a ListBox) that will be
/// used as drop target. Must be set as global drop target by attachedProperty.
/// </summary>
public interface IDropTarget
{
    /// <summary>
    /// Called while dragging on a potential drop target. Use this method to test compatibility of
    /// dragInfo.Data with the current position and set dropInfo.DropTargetAdorner and dropInfo.ActiveEffects.
    /// dropInfo.Data is already set.
    /// </summary>
    /// <param name="dropInfo">The drop info.</param>
    void DragOver(IDropInfo dropInfo);

    /// <summary>
    /// Called when dropping the item. The drag adorner is already removed. You can look at the
    /// documentation of the drop info interface.
    /// </summary>
    /// <param name="dropInfo">The drop info.</param>
    void Drop(IDropInfo dropInfo);
}
