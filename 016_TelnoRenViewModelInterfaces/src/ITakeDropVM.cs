/*
 * A drop zone that holds a settable take; it combines drop-target and drag-source behavior with a
 * close command and two display flags.
 */
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ITakeDropVM : IDropTargetEx, IDragSource
    {
        ITakeVM Take { get; set; }
        ICommand CloseTakeCommand { get; }

        bool ShowCloseTakeButton { get; }
        bool ShowDropZoneIndication { get; set; }
   
    }
}
