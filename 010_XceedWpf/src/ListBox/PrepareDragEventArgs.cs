/*
 * Cancelable event data that wraps a drag-and-drop context; the constructor rejects null and the
 * context cannot be replaced afterwards.
 */
using System;
using System.ComponentModel;
using Xceed.Wpf.DragDrop;
using Xceed.Wpf.Utils;

namespace Xceed.Wpf.ListBox
{
    public class PrepareDragEventArgs : CancelEventArgs
    {
        public PrepareDragEventArgs( DragDropContext dragDropContext )
        {
            if( dragDropContext == null )
                throw new ArgumentNullException( "dragContext" );

            this.DragDropContext = dragDropContext;
        }

        public DragDropContext DragDropContext { get; private set; }
    }
}
