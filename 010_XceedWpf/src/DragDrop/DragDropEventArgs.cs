/*
 * Base event data carrying the drag's DragDropContext; the constructor rejects null, so the
 * property is never null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Xceed.Wpf.DragDrop
{
	public class DragDropEventArgs : EventArgs
	{
		#region Constructors

		internal DragDropEventArgs( DragDropContext dragDropContext )
		{
			if( dragDropContext == null )
			{
				throw new ArgumentNullException( "dragDropContext" );
			}

			this.DragDropContext = dragDropContext;
		}

		#endregion

		#region DragDropContext Property

		public DragDropContext DragDropContext
		{
			get;
			private set;
		}

		#endregion
	}
}
