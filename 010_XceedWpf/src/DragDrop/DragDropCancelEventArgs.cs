using System.Runtime.CompilerServices;

namespace Xceed.Wpf.DragDrop
{
	/// <summary>
	///  Event data for a drag-drop operation that can be canceled.
	/// </summary>
	public class DragDropCancelEventArgs : DragDropEventArgs
	{
		// Constructors
		#region Constructors

		internal DragDropCancelEventArgs( DragDropContext dragDropContext )
			: base( dragDropContext )
		{
		}

		#endregion

		#region Cancel Property

		/// <summary>
		/// Starts false; a handler sets it to true to request cancellation of the operation.
		/// </summary>
		public bool Cancel
		{
			get;
			set;
		}

		#endregion
	}
}
