using System.Collections.ObjectModel;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.ViewModel.Interfaces.ContextMenu;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Stack of takes shown in the main screen; it is both a drag source and a drop target, and owns
/// resources released through Dispose.
/// </summary>
public interface IStackVM : IDragSource, IDropTargetEx, IDisposable
{
    /// <summary>
    ///     Opens incoming export take data to be displayed in stack during conversion/processing
    /// </summary>
    Task OpenTakeAsync(int tempTake);

    /// <summary>
    ///     Clear all takes from the stack
    /// </summary>
    void ClearStack();

    MultiViewModeEnum CurrentMultiViewModeEnum { get; set; }
    List<IDelegatedMenuItem> ContextMenu { get; set; }
    IStackTakeVM SelectedTake { get; set; }
    ReadOnlyObservableCollection<IStackTakeVM> Takes { get; }
    bool ShowDropZoneIndication { get; set; }
    bool EnableDropZone { get; set; }

    /// <summary>
    /// Takes a list of take ids and a target path and returns the wait dialog VM that reports
    /// progress for that export.
    /// </summary>
    IProcessingPleaseWaitVM StartNewExportSession(IReadOnlyList<int> takeIds, string selectedPath);

    /// <summary>
    ///     Event that will trigger the creation of a new ExportSessionVM
    /// </summary>
    event Action<IReadOnlyList<int>> StartExport;
}
