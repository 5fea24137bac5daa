/*
 * Builds a live list of video capture sources for a debug preview view, updated on the dispatcher.
 * The capture model's source list is narrowed to video sources and gated by this view model's
 * IsActive flag. Each source that passes is wrapped in an entry that owns a rendering control and
 * a buffering video sink. DisposeMany disposes an entry when it leaves the list, and Dispose ends
 * the whole pipeline.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.GUI;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
#nullable enable
namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware;

public sealed partial class ActiveVideoCaptureSourcesViewVM : ReactiveObject, IDisposable, IActiveVideoCaptureSourcesViewVM
{
    private readonly ReadOnlyObservableCollection<IActiveVideoCaptureSourcesViewEntryVM> _entries;
    private readonly DisposableGroup _cd = new DisposableGroup();

    public ActiveVideoCaptureSourcesViewVM(ICaptureModel captureModel,
        IShaderCompiler shaderCompiler, GeneralSettings generalSettings, ISchedulers schedulers)
    {
        // ObserveOn comes first, so entry creation and the Bind into _entries both run on the
        // dispatcher. When IsActive turns false every source is filtered out, so every entry is
        // disposed. Turning it true again builds fresh entries, each with a new control that reads
        // UseDxRendering at that moment.
        _cd.Add(captureModel.CaptureSources
            .Connect()
            .ObserveOn(schedulers.Dispatcher)
            .Filter(v => v is ICaptureModelSourceVideo)
            .FilterOnObservable(_ => this.WhenAnyValue(v => v.IsActive))
            .Transform(v => (ICaptureModelSourceVideo)v)
            .Transform(v => (IActiveVideoCaptureSourcesViewEntryVM)
                new ActiveVideoCaptureSourcesViewEntryVM(v, new(shaderCompiler, generalSettings.UseDxRendering)))
            .DisposeMany()
            .Bind(out _entries)
            .Subscribe());
    }

    public ReadOnlyObservableCollection<IActiveVideoCaptureSourcesViewEntryVM> Entries => _entries;

    [Reactive] public partial bool IsActive { get; set; }

    public void Dispose() => _cd?.Dispose();

    public sealed class ActiveVideoCaptureSourcesViewEntryVM(
        ICaptureModelSourceVideo captureModelSource, VideoWithOverlayItemsControl videoElement) 
        : ReactiveObject, IActiveVideoCaptureSourcesViewEntryVM, IDisposable
    {
        /// <summary>
        /// The sink is attached while the entry is constructed, so video reaches VideoElement as
        /// soon as the source passes the filter; the result may be null.
        /// </summary>
        private readonly IDisposable? _sub = captureModelSource.AddVideoSinkBuffering(videoElement);

        public VideoWithOverlayItemsControl VideoElement { get; } = videoElement;

        public string Name => captureModelSource.Name;
        
        public void Dispose()
        {
            // The sink is released before the control it feeds is disposed.
            _sub?.Dispose();
            VideoElement?.Dispose();
        }
    }
}
