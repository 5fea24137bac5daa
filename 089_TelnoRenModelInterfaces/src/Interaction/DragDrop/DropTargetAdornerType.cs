namespace TelnoRen.Model.Interfaces.Interaction.DragDrop;

/// <summary>
/// Specifies the kind of adorner shown on a drop target.
/// </summary>
public enum DropTargetAdornerType
{
    /// <summary>No adorner is shown.</summary>
    None,
    /// <summary>The target is highlighted.</summary>
    Highlight,
    /// <summary>An insertion marker is shown.</summary>
    Insert,
}
