namespace TelnoRen.Model.Interfaces.Interaction.DragDrop;

/// <summary>
/// IDropTarget with DragEnter support.
/// </summary>
public interface IDropTargetEnter : IDropTarget
{
    /// <summary>
    /// Called when a drag enters the drop target.
    /// At the time drag enter is called, DragOver has already been called the first time.
    /// If the target wants to visibly reserve space (like an insertion marker at a position),
    /// the logic would go here (because when a drag enters the target, the target must still reserve space like it was there,
    /// even if DragOver gets called only on sub-elements).
    /// </summary>
    /// <param name="dropInfo">The drop info.</param>
    void DragEnter(IDropInfo dropInfo);
}
