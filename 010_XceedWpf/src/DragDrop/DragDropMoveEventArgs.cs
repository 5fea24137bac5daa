namespace Xceed.Wpf.DragDrop
{
	/// <summary>
	/// Raised on each mouse move of a drag.
	/// </summary>
	public class DragDropMoveEventArgs : DragDropEventArgs
	{
		internal DragDropMoveEventArgs( DragDropContext dragDropContext )
			: base( dragDropContext )
		{
		}
	}
}
