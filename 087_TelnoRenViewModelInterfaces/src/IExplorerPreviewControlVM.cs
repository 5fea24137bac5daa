/*
 * Exposes the take being previewed in the explorer, its editable comment and display flags.
 */
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IExplorerPreviewControlVM : IDisposable
    {
		IExplorerTakeVM SelectedTake { get; }
		string Comment { get; set; }
		bool UseDxRendering { get; }
        bool ShowGolfInfo { get; }
        bool IsCommentsEnabled { get; }
    }
}
