/*
 * Populates a take stack for the designer with 22 sample takes. The first two are open and
 * labelled "A|B" and "B", the next twenty are closed and labelled "B", and all share one
 * thumbnail. The takes are fixed once built. Every async, export and drag-drop member returns a
 * completed task, returns null or does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;

namespace TelnoRen.ViewModel.Design;

public sealed partial class StackDesignVM : IStackVM
{
    public StackDesignVM()
    {
        var takes = new ObservableCollection<IStackTakeVM>
        {
            new StackTakeDesignVM
            { ThumbnailOverlayText = "A|B", IsOpen = true, ThumbnailURI = "http://static02.vg.no/drfront/images/2011-09/06/88-fd97b08e-db5233df.png" },
            new StackTakeDesignVM
                { ThumbnailOverlayText = "B", IsOpen = true, ThumbnailURI = "http://static02.vg.no/drfront/images/2011-09/06/88-fd97b08e-db5233df.png" }
        };
        for (int i = 0; i < 20; i++)
        {
            takes.Add(new StackTakeDesignVM
                { ThumbnailOverlayText = "B", IsOpen = false, ThumbnailURI = "http://static02.vg.no/drfront/images/2011-09/06/88-fd97b08e-db5233df.png" });
        }
        // The wrapped collection is a local variable that nothing else holds, so the stack can
        // never gain or lose takes.
        Takes = new ReadOnlyObservableCollection<IStackTakeVM>(takes);
    }

    public IStackTakeVM SelectedTake { get; set; }

    public ReadOnlyObservableCollection<IStackTakeVM> Takes { get; }

    public Task OpenTakeAsync(int tempTake)
    {
        // Returns a task that is already complete, so awaiting callers continue at once without
        // anything being opened.
        return Task.FromResult<object>(null);
    }

    public void ClearStack()
    {
    }

    public MultiViewModeEnum CurrentMultiViewModeEnum { get; set; }

    public List<IDelegatedMenuItem> ContextMenu { get; set; }

    public bool ShowDropZoneIndication { get; set; }

    public bool EnableDropZone { get; set; }

    /// <summary>
    /// Declared but never raised in this class.
    /// </summary>
    public event Action<IReadOnlyList<int>> StartExport;

    /// <summary>
    /// Returns null whatever ids or path are passed, so callers get no progress view.
    /// </summary>
    public IProcessingPleaseWaitVM StartNewExportSession(IReadOnlyList<int> takeIds, string selectedPath = null)
    {
        return null;
    }

    public bool IsPopupOpen { get; private set; }

    public void StartDrag(IDragInfo dragInfo)
    {
    }

    public void DragOver(IDropInfo dropInfo)
    {
    }

    public void Drop(IDropInfo dropInfo)
    {
    }

    public void DragStarted(IDragInfo dragInfo)
    {
    }

    public void DragStopped(IDragInfo dragInfo)
    {
    }

    public void Dispose()
    {
        // Only the selected take, if one was set, is disposed; the 22 takes in Takes are left as
        // they are.
        SelectedTake?.Dispose();
    }
}
