namespace TelnoRen.Model.Interfaces.Interaction.DragDrop;

/// <summary>
/// Interface for a drop target with cleanup methods such as DragStopped.
/// </summary>
public interface IDropTargetEx : IDropTarget
{
    /// <summary>
    /// Called when dragging on this drop target started.
    /// If the target wants to visibly reserver space (like an insertion marker at a position), please implement DragEnter/DragLeave instead.
    /// </summary>
    /// <param name="dragInfo">The drag drop context.</param>
    void DragStarted(IDragInfo dragInfo);

    /// <summary>
    /// Called when the drag operation finished.
    /// To remove remaining adorners of the drop target and maybe show source visuals of hidden types again.
    /// </summary>
    /// <param name="dragInfo">The drag drop context.</param>
    void DragStopped(IDragInfo dragInfo);
}
