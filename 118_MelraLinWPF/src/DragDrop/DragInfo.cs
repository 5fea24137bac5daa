using System.Collections;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;

namespace MelraLin.WPF.DragDrop
{
    /// <summary>
    /// What a drag source hands over: built by DragDrop when a drag starts on an element with
    /// IsDragSource, then filled by the element's IDragSource (StartDrag). The drag runs only when
    /// Data is set and AllowedEffects is not None.
    /// </summary>
    public class DragInfo : IDragInfo
    {
        public DragInfo(object sourceItem, IEnumerable sourceCollection)
        {
            SourceItem = sourceItem;
            SourceCollection = sourceCollection;
            SourceItems = sourceItem != null ? new[] { sourceItem } : new object[0];
            AllowedEffects = DragDropEffects.Move;
        }

        public object Data { get; set; }

        public DragDropEffects AllowedEffects { get; set; }

        public IEnumerable SourceCollection { get; }

        /// <summary>
        /// The item under the mouse when the drag started: the ItemsControl item, or the
        /// DataContext of the drag source element.
        /// </summary>
        public object SourceItem { get; }

        public IEnumerable SourceItems { get; }

        /// <summary>
        /// Stored for the handlers; no drag adorner is drawn (the cursor shows the effect).
        /// </summary>
        public bool ShowDragAdorner { get; set; }

        public string VisualElementName { get; set; }
    }
}
