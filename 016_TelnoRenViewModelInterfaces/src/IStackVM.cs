using System.Collections.ObjectModel;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.ViewModel.Interfaces.ContextMenu;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// The stack of takes, a drag source and drop target.
/// </summary>
public interface IStackVM : IDragSource, IDropTargetEx, IDropTarget, IDropTargetEnter, IDropTargetLeave, IDisposable
{
    /// <summary>
    /// Takes a take id to open.
    /// </summary>
    Task OpenTakeAsync(int tempTake);

    void ClearStack();
    
    MultiViewModeEnum CurrentMultiViewModeEnum { get; set; }

    List<IDelegatedMenuItem> ContextMenu { get; set; }
    
    IStackTakeVM? SelectedTake { get; set; }

    ReadOnlyObservableCollection<IStackTakeVM> Takes { get; }
    
    /// <summary>
    /// Are drops enabled? (ala when warning is displayed, no!)
    /// </summary>
    bool ShowDropZoneIndication { get; set; }
    
    /// <summary>
    /// Unlike ShowDropZoneIndication, this turns drops on or off, not just their display.
    /// </summary>
    bool EnableDropZone { get; set; }

    /// <summary>
    /// Export command asigned to each stack by the shell..
    /// This is how you start exporting from stacks
    /// </summary>
    event Action<IReadOnlyList<int>> StartExport;

    /// <summary>
    /// Consumed by context menus
    /// </summary>
    IProcessingPleaseWaitVM StartNewExportSession(IReadOnlyList<int> takeIds, string selectedPath);
}
