using System.Collections;

namespace TelnoRen.Model.Interfaces.Interaction.DragDrop;

/// <summary>
/// The IDropInfo interface is used by the drop target and the drag source to communicate. It is the
/// only communication path. The same interface is the IDragInfo of the IDragSource.
/// </summary>
public interface IDropInfo
{
    /// <summary>
    /// Gets the data that is dragged.
    /// </summary>
    /// <value>
    /// The dragged data. Is the same as IDragInfo.Data.
    /// </value>
    object? Data { get; }

    /// <summary>
    /// Gets the drag info.
    /// </summary>
    /// <value>
    /// The drag info that was passed from the IDragSource during StartDrag.
    /// </value>
    IDragInfo DragInfo { get; }

    /// <summary>
    /// Gets or sets the type of the drop target adorner.
    /// </summary>
    /// <value>
    /// The type of the drop target adorner.
    /// </value>
    DropTargetAdornerType DropTargetAdorner { get; set; }

    /// <summary>
    /// Gets or sets the drag drop effects. This must be set by IDropTarget.DragOver() for validation.
    /// </summary>
    /// <value>
    /// The drag drop effects.
    /// </value>
    DragDropEffects ActiveEffects { get; set; }

    /// <summary>
    /// Gets the index of the insert position in the target collection. This is -1 when dropping on a
    /// collection control to add the item at the end.
    /// </summary>
    /// <value>
    /// The index of the insert position.
    /// </value>
    int InsertIndex { get; }

    /// <summary>
    /// Gets the target collection.
    /// </summary>
    /// <value>
    /// The target collection.
    /// </value>
    IEnumerable? TargetCollection { get; }

    /// <summary>
    /// Gets the target item.
    /// </summary>
    /// <value>
    /// The target item.
    /// </value>
    object? TargetItem { get; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance should show a drag adorner or not.
    /// </summary>
    /// <value>
    ///   <c>true</c> if a drag adorner should be shown; otherwise, <c>false</c>.
    /// </value>
    bool ShowDragAdorner { get; set; }

    /// <summary>
    /// Gets or sets the name of the visual element in the DropTarget. This will be used for the drag
    /// adorner. You can instead also set ShowDragAdorner to true.
    /// </summary>
    /// <value>
    /// The name of the visual element for the drag adorner.
    /// </value>
    string VisualElementName { get; set; }
}
