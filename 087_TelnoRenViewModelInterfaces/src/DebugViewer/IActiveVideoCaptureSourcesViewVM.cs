/*
 * Declares a debug view of active video capture sources as a settable IsActive flag and a
 * read-only observable collection of disposable entries. Each entry pairs a name with a
 * video-with-overlay control.
 */
using System.Collections.ObjectModel;
using MelraLin.Video.GUI;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IActiveVideoCaptureSourcesViewEntryVM : IDisposable
{
    VideoWithOverlayItemsControl VideoElement { get; }
    string Name { get; }
}

public interface IActiveVideoCaptureSourcesViewVM
{
    ReadOnlyObservableCollection<IActiveVideoCaptureSourcesViewEntryVM> Entries { get; }
    bool IsActive { get; set; }
}
