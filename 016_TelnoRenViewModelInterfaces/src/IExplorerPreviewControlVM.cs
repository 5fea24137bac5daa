/*
 * Exposes what a preview pane binds to: a possibly null selected explorer take, an editable
 * comment, and display flags.
 */
namespace TelnoRen.ViewModel.Interfaces;

public interface IExplorerPreviewControlVM : IDisposable
{
    IExplorerTakeVM? SelectedTake { get; }
    
    string? Comment { get; set; }
    
    bool UseDxRendering { get; }
    
    bool ShowGolfInfo { get; }
    
    bool IsCommentsEnabled { get; }
}
