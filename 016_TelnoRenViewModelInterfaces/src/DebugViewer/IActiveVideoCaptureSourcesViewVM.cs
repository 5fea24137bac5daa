/*
 * Lists the active capture source entries as a read-only observable collection that views can bind
 * to, beside an IsActive flag that callers can both read and set.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.DirectShow;
using MelraLin.Video.GUI;
using System.Collections.ObjectModel;
using static System.Net.Mime.MediaTypeNames;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IActiveVideoCaptureSourcesViewVM
{
    ReadOnlyObservableCollection<IActiveVideoCaptureSourcesViewEntryVM> Entries { get; }
    bool IsActive { get; set; }
}
