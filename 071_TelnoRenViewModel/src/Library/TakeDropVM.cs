/*
 * Holds at most one take dropped into a zone and lets it be dragged out again or cleared. A drag
 * whose data is a take turns on the drop-zone indication, and any drag stopping turns it off.
 * DragOver accepts only takes, as a move. Drop stores the take and sets the explorer's DropChanged
 * flag. The Take setter also drives ShowCloseTakeButton, so drops and the close command both keep
 * the button in step.
 */
using System.Windows.Input;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library
{
    public sealed class TakeDropVM : ReactiveUI.ReactiveObject, TelnoRen.ViewModel.Interfaces.ITakeDropVM, IDropTargetEx, IDropTarget, IDragSource
    {
        private readonly SwingExplorerVM _swingExplorerVM;
        private System.Windows.Input.ICommand _closeTakeCommand;
        private bool _showCloseTakeButton;
        private bool _showDropZoneIndication;
        private TelnoRen.ViewModel.Interfaces.ITakeVM _take;

        public TakeDropVM(SwingExplorerVM swingExplorerVM)
        {
            _swingExplorerVM = swingExplorerVM;
        }

        public void DragStarted(IDragInfo dragInfo)
        {
            // Only take payloads light the zone; a null dragInfo or other data leaves the flag
            // unchanged.
            if (dragInfo?.Data is TelnoRen.ViewModel.Interfaces.ITakeVM)
                ShowDropZoneIndication = true;
        }

        public bool ShowDropZoneIndication
        {
            get => _showDropZoneIndication;
            set => this.RaiseAndSetIfChanged(ref _showDropZoneIndication, value);
        }

        public void DragStopped(IDragInfo dragInfo)
        {
            // Cleared for every drag, whatever its payload.
            ShowDropZoneIndication = false;
        }

        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.Data is TelnoRen.ViewModel.Interfaces.ITakeVM)
            {
                dropInfo.DropTargetAdorner = DropTargetAdornerType.Highlight;
                dropInfo.ActiveEffects = DragDropEffects.Move;
            }
            else
            {
                // Non-take data gets no effect, so the drop is refused here.
                dropInfo.ActiveEffects = DragDropEffects.None;
            }
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Data is TelnoRen.ViewModel.Interfaces.ITakeVM take)
            {
                Take = take;
                // Set only on drop; clearing through CloseTakeCommand leaves this flag as it is.
                _swingExplorerVM.DropChanged = true;
            }
        }

        public TelnoRen.ViewModel.Interfaces.ITakeVM Take
        {
            get => _take;
            set
            {
                this.RaiseAndSetIfChanged(ref _take, value);
                // Runs on every assignment: a non-null take shows the close button and null hides
                // it.
                ShowCloseTakeButton = value != null;
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards; clearing through the Take setter also
        /// hides the close button.
        /// </summary>
        public ICommand CloseTakeCommand => _closeTakeCommand ??= ReactiveCommand.Create(() =>
        {
            TelnoRen.ViewModel.Interfaces.ITakeVM result = null;
            Take = null;
            return result;
        });

        public bool ShowCloseTakeButton
        {
            get => _showCloseTakeButton;
            private set => this.RaiseAndSetIfChanged(ref _showCloseTakeButton, value);
        }

        public void StartDrag(IDragInfo dragInfo)
        {
            // With no take held, dragInfo is left untouched, so nothing is offered for dragging.
            if (Take != null)
            {
                dragInfo.Data = Take;
                dragInfo.ShowDragAdorner = true;
                dragInfo.AllowedEffects = DragDropEffects.Move;
            }
        }
    }
}
