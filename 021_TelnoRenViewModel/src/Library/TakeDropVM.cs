/*
 * Holds one take that the user drops onto a drop zone, and lets it be cleared or dragged out
 * again. While a take is being dragged, the drop-zone indication is on. Dropping stores the take,
 * flags the shared explorer, and turns on the close button through the Take setter.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using System.Windows;
using System.Windows.Input;
using MelraLin.WPF.DragDrop;
using MelraLin.WPF.VM;

namespace TelnoRen.ViewModel.Library
{
    public sealed class TakeDropVM : ReactiveObject, ITakeDropVM, MelraLin.WPF.DragDrop.IDropTargetEx
    {
        private readonly SwingExplorerVM _swingExplorerVM;
        private ICommand _closeTakeCommand;
        private bool _showCloseTakeButton;
        private bool _showDropZoneIndication;
        private ITakeVM _take;

        public TakeDropVM(SwingExplorerVM swingExplorerVM)
        {
            this._swingExplorerVM = swingExplorerVM;
        }

        public void DragStarted(IDragInfo dragInfo)
        {
            // Only takes switch the indication on. Other drag data and a null dragInfo leave it
            // unchanged.
            if (dragInfo?.Data is ITakeVM)
                ShowDropZoneIndication = true;
        }

        public bool ShowDropZoneIndication
        {
            get => _showDropZoneIndication;
            set => this.RaiseAndSetIfChanged(ref _showDropZoneIndication, value);
        }

        public void DragStopped(IDragInfo dragInfo)
        {
            // Turned off at the end of any drag, whatever was dragged.
            ShowDropZoneIndication = false;
        }

        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is ITakeVM)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.ActiveEffects = DragDropEffects.Copy;
            }
            else
            {
                // Non-take data gets no effect and no highlight.
                dropInfo.ActiveEffects = DragDropEffects.None;
            }
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            var takeVM = dropInfo.Data as ITakeVM;
            if (takeVM != null)
            {
                this.Take = takeVM;
                // Set on every accepted drop, even when the same take is dropped again and Take
                // does not change.
                this._swingExplorerVM.DropChanged = true;
            }
        }

        public ITakeVM Take
        {
            get { return _take; }
            set
            {
                this.RaiseAndSetIfChanged(ref _take, value);
                // Runs on every set, so the button follows the current value, and clearing to null
                // hides it.
                ShowCloseTakeButton = value != null;
            }
        }

        /// <summary>
        /// Created once on first read and reused afterwards.
        /// </summary>
        public ICommand CloseTakeCommand => _closeTakeCommand ??
                                            (_closeTakeCommand = new DelegateCommand(() =>
                                            {
                                                Take = null;
                                            }));

        public bool ShowCloseTakeButton
        {
            get => _showCloseTakeButton;
            private set => this.RaiseAndSetIfChanged(ref _showCloseTakeButton, value);
        }

        public void StartDrag(IDragInfo dragInfo)
        {
            // With no take, the drag info is left unchanged.
            if (Take != null)
            {
                dragInfo.Data = Take;
                dragInfo.ShowDragAdorner = true;
                dragInfo.AllowedEffects = DragDropEffects.Copy;
            }
        }
    }
}
