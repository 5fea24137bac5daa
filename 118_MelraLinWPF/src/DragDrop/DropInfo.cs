using System.Collections;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;

namespace MelraLin.WPF.DragDrop
{
    /// <summary>
    /// What a drop target is shown while a drag is over it: built by DragDrop for each drag event
    /// on an element with IsDropTarget and passed to its IDropTarget, which sets ActiveEffects to
    /// accept the data.
    /// </summary>
    public class DropInfo : IDropInfo
    {
        public DropInfo(object data, IDragInfo dragInfo, string visualElementName, object targetItem,
            IEnumerable targetCollection, int insertIndex)
        {
            Data = data;
            DragInfo = dragInfo;
            VisualElementName = visualElementName;
            TargetItem = targetItem;
            TargetCollection = targetCollection;
            InsertIndex = insertIndex;
        }

        /// <summary>
        /// The drag source's IDragInfo.Data for a drag started in this program, otherwise the WPF
        /// IDataObject (e.g. files dragged from the desktop).
        /// </summary>
        public object Data { get; }

        /// <summary>
        /// Null for a drag that did not start in this program.
        /// </summary>
        public IDragInfo DragInfo { get; }

        /// <summary>
        /// Stored for the handlers; no adorner is drawn (the views show the view models' drop-zone
        /// flags).
        /// </summary>
        public DropTargetAdornerType DropTargetAdorner { get; set; }

        /// <summary>
        /// None until the handler accepts the data.
        /// </summary>
        public DragDropEffects ActiveEffects { get; set; }

        /// <summary>
        /// The index of the item under the mouse in an ItemsControl target, otherwise -1 (add at the
        /// end).
        /// </summary>
        public int InsertIndex { get; }

        public IEnumerable TargetCollection { get; }

        /// <summary>
        /// The ItemsControl item under the mouse, or the DataContext of the drop target element.
        /// </summary>
        public object TargetItem { get; }

        public bool ShowDragAdorner { get; set; }

        /// <summary>
        /// The x:Name of the drop target element, so one handler can tell its drop zones apart.
        /// </summary>
        public string VisualElementName { get; set; }
    }
}
