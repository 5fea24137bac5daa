/*
 * Design-time preview panel for the explorer with a sample comment. Comments are enabled and
 * DirectX rendering is off. No take is selected, and Dispose has nothing to release.
 */
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Interaction.Enums;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design;

public sealed class ExplorerPreviewControlDesignVM : IExplorerPreviewControlVM
{
    public ExplorerPreviewControlDesignVM ()
    {
        // Long enough to show how the comment area wraps.
        Comment             = "Lorem ipsum yadi yada some text goes here, and here, and here...";
        // Get-only, so the value stays false for the life of the object.
        UseDxRendering      = false;
        IsCommentsEnabled   = true;
    }

    public bool          UseDxRendering { get; }
    public bool          ShowGolfInfo { get; private set; }
    public bool          IsCommentsEnabled { get; }
    public IExplorerTakeVM? SelectedTake { get; set; }
    public string? Comment { get; set; }
    public void Dispose ()
    {

    }
}
