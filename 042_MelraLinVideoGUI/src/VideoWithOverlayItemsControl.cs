/*
 * Hosts a video presenter as item 0 of an ItemsControl and lays the overlay elements over it in
 * the same full-size rectangle. The overlays are bound to the presenter's actual size and scale
 * transform. The UseDxRendering setter builds the presenter from the frame distributor, shader
 * compiler and filter state model, and rebuilds it when the mode changes. Hiding the control
 * disposes the presenter, and showing it again rebuilds it in the last chosen mode. The lock and
 * UpdatePrimaryChild keep the swap of the primary element consistent with layout passes.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.GUI.WPF;
using MelraLin.WpfFramework.Extensions;
using TelnoRen.Installation.Info;
using MotionCatalyst.Installation.Windows;

namespace MelraLin.Video.GUI;

public sealed class VideoWithOverlayItemsControl :
    ItemsControl,
    IVideoSink,
    IDisposable
{
    /// <summary>
    /// Fixed after construction. Each entry is arranged over the whole control and rebound whenever
    /// the primary element changes.
    /// </summary>
    readonly FrameworkElement[] _overlayElements;
    /// <summary>
    /// Guards _primaryVideoElement and the Items edits in UpdatePrimaryChild so that
    /// MeasureOverride and ArrangeOverride never see a half-finished swap.
    /// </summary>
    readonly Lock _syncRoot = new();
    /// <summary>
    /// Callbacks run in registration order by ForceRenderUpdate. RegisterUpdateRequest adds them,
    /// and disposing its return value removes them.
    /// </summary>
    readonly List<Action> _requestUpdate = [];
    bool _isDisposed;
    FrameworkElement _primaryVideoElement;
    /// <summary>
    /// Stays null until the property is assigned. The XAML constructor never assigns it, so
    /// HandleIsVisibleChanged builds no presenter until it is set.
    /// </summary>
    bool? _useDxRendering;
    VideoPresenterRenderSource? _videoPresenter;
    readonly IVideoFrameDistributor _videoFrameDistributor;
    readonly IShaderCompiler _shaderCompiler;
    readonly IVideoFilterProcessingStateModel _videoFilterProcessingStateModel;
    /// <summary>
    /// True only when this instance created the distributor, so Dispose disposes it. A distributor
    /// passed in by the caller stays the caller's to dispose.
    /// </summary>
    readonly bool _ownsVideoFrameDistributor;

    [Obsolete("Do not use this constructor directly, only expected to be used by XAML.")]
    public VideoWithOverlayItemsControl()
    {
        // The XAML path resolves the shader compiler from the application's temp directory, leaves
        // the filter state model null and builds no presenter, so only the placeholder element is
        // shown.
        var paths = ApplicationPaths.FromRegistry(new AppRegistryService());
        _shaderCompiler = ShaderCompiler.Get(paths.TempDir);
        _primaryVideoElement = new();
        _overlayElements = [];
        _videoFrameDistributor = new VideoFrameDistributor();
        _ownsVideoFrameDistributor = true;
        VerticalAlignment = VerticalAlignment.Stretch;
        HorizontalAlignment = HorizontalAlignment.Stretch;
        // Inserts the empty placeholder as item 0, the slot kept for the video element.
        UpdatePrimaryChild(_primaryVideoElement);
        IsVisibleChanged += HandleIsVisibleChanged;
    }

    public VideoWithOverlayItemsControl(
        IShaderCompiler shaderCompiler,
        bool useDxRendering,
        IVideoFilterProcessingStateModel videoFilterProcessingStateModel = null,
        params FrameworkElement[] slaveElements)
    {
        _videoFrameDistributor = new VideoFrameDistributor();
        _ownsVideoFrameDistributor = true;
        _shaderCompiler = shaderCompiler;
        _videoFilterProcessingStateModel = videoFilterProcessingStateModel;
        _primaryVideoElement = new();
        _overlayElements = slaveElements ?? [];
        VerticalAlignment = VerticalAlignment.Stretch;
        HorizontalAlignment = HorizontalAlignment.Stretch;
        // Builds the presenter, which becomes _primaryVideoElement through UpdateVideoPresenter.
        UseDxRendering = useDxRendering;
        // _primaryVideoElement now refers to the presenter, so this call removes it from Items and
        // reinserts it at index 0.
        UpdatePrimaryChild(_primaryVideoElement);

        if (slaveElements is not null)
        {
            foreach (var element in slaveElements)
            {
                // WPF refuses to add an element that already has a logical parent, so each overlay
                // is detached first.
                element.Parent?.RemoveChild(element);
                // Overlays follow the primary element, which UpdatePrimaryChild always keeps at
                // index 0.
                Items.Add(element);
            }
        }

        IsVisibleChanged += HandleIsVisibleChanged;
    }

    public VideoWithOverlayItemsControl(
        IVideoFrameDistributor videoFrameDistributor,
        IShaderCompiler shaderCompiler,
        bool useDxRendering,
        IVideoFilterProcessingStateModel videoFilterProcessingStateModel = null,
        params FrameworkElement[] slaveElements)
    {
        // The distributor is injected and _ownsVideoFrameDistributor stays false, so Dispose
        // leaves it alone.
        _videoFrameDistributor = videoFrameDistributor;
        _shaderCompiler = shaderCompiler;
        _videoFilterProcessingStateModel = videoFilterProcessingStateModel;
        _primaryVideoElement = new();
        _overlayElements = slaveElements ?? [];
        VerticalAlignment = VerticalAlignment.Stretch;
        HorizontalAlignment = HorizontalAlignment.Stretch;
        UseDxRendering = useDxRendering;
        UpdatePrimaryChild(_primaryVideoElement);

        if (slaveElements is not null)
        {
            foreach (var element in slaveElements)
            {
                element.Parent?.RemoveChild(element);
                Items.Add(element);
            }
        }

        IsVisibleChanged += HandleIsVisibleChanged;
    }

    public bool? UseDxRendering
    {
        get => _useDxRendering;
        set
        {
            // Unwraps the value and rejects null, so after the first assignment the field always
            // holds true or false.
            if (value is not { } useDx)
                throw new InvalidOperationException("Null not allowed. Specify true or false.");

            // Rebuilds only when the mode changes or no presenter exists, for example after hiding
            // disposed it. Assigning the same value while a presenter exists does nothing.
            if (_useDxRendering != useDx || _videoPresenter is null)
            {
                _useDxRendering = useDx;
                UpdateVideoPresenter(useDx);
            }
        }
    }

    public IVideoPresenter? VideoPresenter => _videoPresenter;

    public void Dispose()
    {
        Dispose(isDisposing: true);
    }

    /// <summary>
    /// Runs each registered callback synchronously on the calling thread. UpdatePrimaryChild calls
    /// it whenever a non-null child is installed.
    /// </summary>
    public void ForceRenderUpdate()
    {
        foreach (var requestUpdate in _requestUpdate)
        {
            requestUpdate();
        }
    }

    public IDisposable RegisterUpdateRequest(Action requestUpdate)
    {
        _requestUpdate.Add(requestUpdate);
        // The returned disposable removes this exact callback, so a caller can stop receiving
        // requests.
        return Disposable.Create(_requestUpdate, a => a.Remove(requestUpdate));
    }

    /// <summary>
    /// The primary element and every overlay get the same rectangle at the origin, so they stack on
    /// top of one another.
    /// </summary>
    protected override Size ArrangeOverride(Size sizeFinal)
    {
        base.ArrangeOverride(sizeFinal);
        using (_syncRoot.EnterScope())
        {
            foreach (var element in _overlayElements)
            {
                element.Arrange(new(0, 0, sizeFinal.Width, sizeFinal.Height));
            }

            _primaryVideoElement?.Arrange(new(0, 0, sizeFinal.Width, sizeFinal.Height));
            return sizeFinal;
        }
    }

    /// <summary>
    /// Overlays are measured but do not affect the result. The desired size is the primary
    /// element's, or Size.Empty when there is none.
    /// </summary>
    protected override Size MeasureOverride(Size sizeAvailable)
    {
        base.MeasureOverride(sizeAvailable);
        using (_syncRoot.EnterScope())
        {
            foreach (var element in _overlayElements)
            {
                element.Measure(sizeAvailable);
            }

            _primaryVideoElement?.Measure(sizeAvailable);
            return _primaryVideoElement?.DesiredSize ?? Size.Empty;
        }
    }

    /// <summary>
    /// The flag is set in the finally block, so a second call returns early even if the first one
    /// threw partway through.
    /// </summary>
    void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed) return;

            if (isDisposing)
            {
                IsVisibleChanged -= HandleIsVisibleChanged;
                if (_videoPresenter is not null)
                {
                    // Unsubscribes before disposing, so the disposed presenter can no longer
                    // trigger InvalidateMeasure.
                    _videoPresenter.RenderSourceUpdated -= HandleRenderSourceUpdated;
                    _videoPresenter.Dispose();
                }

                _videoPresenter = null;

                if (_ownsVideoFrameDistributor)
                {
                    _videoFrameDistributor.Dispose();
                }
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// When the control becomes hidden, the presenter is disposed and removed from Items, and the
    /// overlays lose their bindings. When it becomes visible, a new presenter is built, but only if
    /// a rendering mode has been chosen.
    /// </summary>
    void HandleIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is false)
        {
            if (_videoPresenter is not null)
            {
                _videoPresenter.RenderSourceUpdated -= HandleRenderSourceUpdated;
                _videoPresenter.Dispose();
            }

            _videoPresenter = null;
            UpdatePrimaryChild(_videoPresenter);
            return;
        }

        if (_videoPresenter is null && _useDxRendering.HasValue)
        {
            UpdateVideoPresenter(_useDxRendering.Value);
        }
    }

    /// <summary>
    /// A null source clears the overlay's Width, Height and LayoutTransform bindings. Otherwise
    /// these track the source's ActualWidth, ActualHeight and its ExternalElementsScaleTransform
    /// property.
    /// </summary>
    void UpdateBinding(FrameworkElement source, FrameworkElement slave)
    {
        ArgumentNullException.ThrowIfNull(slave);
        if (source is null)
        {
            BindingOperations.ClearBinding(slave, WidthProperty);
            BindingOperations.ClearBinding(slave, HeightProperty);
            BindingOperations.ClearBinding(slave, LayoutTransformProperty);
            return;
        }
        var binding1 = new Binding(nameof(ActualWidth)) { Source = source };
        var binding2 = new Binding(nameof(ActualHeight)) { Source = source };
        slave.SetBinding(WidthProperty, binding1);
        slave.SetBinding(HeightProperty, binding2);
        var binding3 = new Binding("ExternalElementsScaleTransform") { Source = source };
        slave.SetBinding(LayoutTransformProperty, binding3);
    }

    void UpdatePrimaryChild(FrameworkElement? child)
    {
        // Items may only be edited on the UI thread. Dispatcher.Invoke blocks until the swap is
        // done, so the code after it sees the new child.
        Dispatcher.Invoke(() =>
        {
            using (_syncRoot.EnterScope())
            {
                var primaryVideoElement = _primaryVideoElement;
                if (primaryVideoElement is not null && Items.Contains(primaryVideoElement))
                {
                    Items.Remove(primaryVideoElement);
                }

                // Null is allowed here. In that case nothing is inserted and the overlay bindings
                // are cleared.
                _primaryVideoElement = child!;

                if (_primaryVideoElement is not null)
                {
                    Items.Insert(0, _primaryVideoElement);
                }

                foreach (var element in _overlayElements)
                {
                    UpdateBinding(_primaryVideoElement!, element);
                }
            }
        });

        // Layout is invalidated after every swap, but render callbacks are requested only when a
        // new child exists.
        InvalidateMeasure();
        if (child is not null)
        {
            ForceRenderUpdate();
        }
    }

    void UpdateVideoPresenter(bool useDx)
    {
        // The old presenter is unsubscribed and disposed before its replacement is built, so only
        // one presenter at a time raises RenderSourceUpdated.
        if (_videoPresenter is not null)
        {
            _videoPresenter.RenderSourceUpdated -= HandleRenderSourceUpdated;
            _videoPresenter.Dispose();
        }

        _videoPresenter = new VideoPresenterRenderSource(_videoFrameDistributor, _shaderCompiler, _videoFilterProcessingStateModel, useDx);
        _videoPresenter.RenderSourceUpdated += HandleRenderSourceUpdated;
        UpdatePrimaryChild(_videoPresenter);
    }

    /// <summary>
    /// A new render source can have a different size, so the control measures again.
    /// </summary>
    void HandleRenderSourceUpdated()
    {
        InvalidateMeasure();
    }
}
