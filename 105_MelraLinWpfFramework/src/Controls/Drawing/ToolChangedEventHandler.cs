namespace MelraLin.WpfFramework.Controls.Drawing;

/// <summary>
/// Raised by <see cref="DrawingController"/> when the active tool changes.
/// </summary>
public delegate void ToolChangedEventHandler(DrawingTool tool);
