namespace TelnoRen.Model.Interfaces.Interaction.DragDrop;

/// <summary>
/// Interface that can be implemented by the DataContext of a control (like a Button) that will be
/// used as drag source. Must be set as global drag source by attachedProperty.
/// </summary>
public interface IDragSource
{
    /// <summary>
    /// Updates the drag info with the available data. The implementer can set allowed drag operations
    /// depending on the pressed mouse buttons and keyboard modifier keys.
    /// </summary>
    /// <param name="dragInfo">The drag info that will be filled.</param>
    void StartDrag(IDragInfo dragInfo);
}
