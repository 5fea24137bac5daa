/*
 * Stands in for a take drop area in the designer: it always holds a take and reports a visible
 * close button, but its close command is null and every drag and drop handler has an empty body,
 * so dragging or dropping on it changes nothing.
 */
using System.Windows.Input;

using GongSolutions.Wpf.DragDrop;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class TakeDropDesignVM : ITakeDropVM, IDropTargetEx, IDropTarget, IDragSource
    {
        public TakeDropDesignVM()
        {
            Take = new TakeDesignVM();
        }

        public ITakeVM Take { get; set; }

        public ICommand CloseTakeCommand
        {
            get { return null; }
        }

        public bool ShowCloseTakeButton
        {
            get { return true; }
        }

        /// <summary>
        /// Explicit implementation, reachable only through an ITakeDropVM reference; it starts as
        /// false.
        /// </summary>
        bool ITakeDropVM.ShowDropZoneIndication { get; set; }

        #region IDragSource methods

        public void DragStarted(IDragInfo dragInfo)
        {
        }

        public void DragStopped(IDragInfo dragInfo)
        {
        }

        #endregion

        #region IDropTarget methods

        public void DragOver(IDropInfo dropInfo)
        {
        }

        public void Drop(IDropInfo dropInfo)
        {
        }

        #endregion

        #region IDragSource methods

        public void StartDrag(IDragInfo dragInfo)
        {
        }

        public void Dropped(IDropInfo dropInfo)
        {
        }

        #endregion
    }
}
