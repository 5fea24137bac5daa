/*
 * One disposable list entry pairing a video overlay control with a display name.
 */
using System;
using MelraLin.Video.GUI;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IActiveVideoCaptureSourcesViewEntryVM : IDisposable
{
    VideoWithOverlayItemsControl  VideoElement { get; }
    string Name { get; }
}
