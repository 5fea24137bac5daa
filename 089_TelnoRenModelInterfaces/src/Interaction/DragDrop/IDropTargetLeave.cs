namespace TelnoRen.Model.Interfaces.Interaction.DragDrop;

/// <summary>
/// IDropTarget with DragLeave support.
/// </summary>
public interface IDropTargetLeave : IDropTarget
{
    /// <summary>
    /// Called when the drag leaves the drop target.
    /// The target can clean up something that appeared to be visibly reserved in DragEnter.
    /// </summary>
    /// <param name="dropInfo">The drop info.</param>
    void DragLeave(IDropInfo dropInfo);
}
