/*
 * A drop zone for a single take that also serves as a drag source, with a close command and a drop
 * indication flag.
 */
using System.Windows.Input;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;

namespace TelnoRen.ViewModel.Interfaces;

public interface ITakeDropVM : IDropTargetEx, IDragSource
{
    ITakeVM Take { get; set; }
    ICommand CloseTakeCommand { get; }
    bool ShowCloseTakeButton { get; }
    bool ShowDropZoneIndication { get; set; }
}
