/*
 * Mirrors the capture model's video sources into a bindable list of preview entries that is filled
 * only while IsActive is true. The constructor builds one DynamicData pipeline. Changes move to
 * the dispatcher scheduler, sources that are not video are dropped, and every remaining source is
 * gated on IsActive. Each admitted source gets an entry that attaches a new video control as a
 * buffering sink. DisposeMany disposes an entry when its source leaves the list or IsActive turns
 * false, and disposing the view model ends the pipeline.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.GUI;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.DebugViewer;


namespace TelnoRen.ViewModel.Windows.DebugViewer.Hardware;

public sealed class ActiveVideoCaptureSourcesViewVM : ReactiveObject, IDisposable, IActiveVideoCaptureSourcesViewVM
{

    public sealed class ActiveVideoCaptureSourcesViewEntryVM : ReactiveObject, IActiveVideoCaptureSourcesViewEntryVM
    {
        public ActiveVideoCaptureSourcesViewEntryVM(
            ICaptureModelSourceVideo captureModelSource,
            VideoWithOverlayItemsControl videoElement)
        {
            _captureModelSource = captureModelSource;
            // The returned handle keeps the control attached as a sink; Dispose releases it before
            // disposing the control.
            _sub = captureModelSource.AddVideoSinkBuffering(videoElement);
            VideoElement = videoElement;
        }

        private readonly ICaptureModelSourceVideo _captureModelSource;


        public string Name => _captureModelSource.Name;

        public VideoWithOverlayItemsControl VideoElement { get; }
        private readonly IDisposable _sub;

        public void Dispose()
        {
            _sub?.Dispose();
            VideoElement?.Dispose();
        }
    }
    
    private readonly ReadOnlyObservableCollection<IActiveVideoCaptureSourcesViewEntryVM> _entries;

    public ReadOnlyObservableCollection<IActiveVideoCaptureSourcesViewEntryVM> Entries => _entries;
    [Reactive]public bool IsActive { get; set; }


    #region Fields

    private readonly DisposableGroup _cd = new();

    #endregion

    public ActiveVideoCaptureSourcesViewVM(
        ICaptureModel captureModel,
        IShaderCompiler shaderCompiler,
        GeneralSettings generalSettings,
        ISchedulers schedulers)
    {
        // Toggling IsActive re-evaluates every source: false removes all entries, which
        // DisposeMany disposes, and true recreates them with fresh video controls.
        _cd.Add(captureModel.CaptureSources.Connect()
            .ObserveOn(schedulers.Dispatcher)
            .Filter(v => v is ICaptureModelSourceVideo)
            .FilterOnObservable(_ => this.WhenAnyValue(v => v.IsActive))
            .Transform(v => (IActiveVideoCaptureSourcesViewEntryVM) new ActiveVideoCaptureSourcesViewEntryVM((ICaptureModelSourceVideo) v, new VideoWithOverlayItemsControl(shaderCompiler, generalSettings.UseDxRendering)))
            .DisposeMany()
            .Bind(out _entries)
            .Subscribe());
    }

    public void Dispose()
    {
        _cd?.Dispose();
    }
}
