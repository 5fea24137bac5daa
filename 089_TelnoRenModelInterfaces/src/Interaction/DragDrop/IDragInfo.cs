using System.Collections;

namespace TelnoRen.Model.Interfaces.Interaction.DragDrop;

/// <summary>
/// The IDragInfo interface is used by the drag source and the drop target to communicate. It is the
/// only communication path. The same interface is passed from the IDragSource to the IDropTarget as
/// IDropInfo where more properties are filled in by the framework.
/// </summary>
public interface IDragInfo
{
    /// <summary>
    /// Gets or sets the data that is dragged.
    /// </summary>
    /// <value>
    /// The data to drag.
    /// </value>
    object Data { get; set; }

    /// <summary>
    /// Gets or sets the drag effects that are allowed. Default is Move. The author of the IDragSource
    /// needs to set this property.
    /// </summary>
    /// <value>
    /// The allowed effects.
    /// </value>
    DragDropEffects AllowedEffects { get; set; }

    /// <summary>
    /// Gets the source collection that contains the item that is dragged.
    /// </summary>
    /// <value>
    /// The source collection.
    /// </value>
    IEnumerable? SourceCollection { get; }

    /// <summary>
    /// Gets the source item.
    /// </summary>
    /// <value>
    /// The source item that is dragged.
    /// </value>
    object? SourceItem { get; }

    /// <summary>
    /// Gets the source items. This enables dragging multiple items.
    /// </summary>
    /// <value>
    /// The dragged source items.
    /// </value>
    IEnumerable? SourceItems { get; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance should show a drag adorner or not.
    /// </summary>
    /// <value>
    ///   <c>true</c> if a drag adorner should be shown; otherwise, <c>false</c>.
    /// </value>
    bool ShowDragAdorner { get; set; }

    /// <summary>
    /// Gets or sets the name of the visual element in the DragSource. This will be used for the drag
    /// adorner. You can instead also set ShowDragAdorner to true.
    /// </summary>
    /// <value>
    /// The name of the visual element for the drag adorner.
    /// </value>
    string VisualElementName { get; set; }
}
