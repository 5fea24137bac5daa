/*
 * Hosts a video presenter as the first item of a WPF ItemsControl and places optional extra
 * elements in the same rectangle, with each extra element's size and transforms bound to the
 * presenter. Setting UseDxRendering, which the full constructor does, builds a presenter through
 * UpdateVideoPresenter and hands it to UpdatePrimaryChild. UpdatePrimaryChild swaps item 0 on the
 * dispatcher under _syncRoot, rebinds the extra elements and then runs the registered update
 * callbacks. The presenter is disposed when the element is hidden and rebuilt when it is shown
 * again. Dispose detaches the children and disposes the presenter and the application paths.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.Video.GUI.WPF;
using TelnoRen.Installation.Info;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;
using System.Reactive.Disposables;
using MelraLin.WPF.Extensions;
using MelraLin.WPF;

namespace MelraLin.Video.GUI;

public sealed class VideoSinkElementWPF : ItemsControl, IMediaSinkConsumer
{
    /// <summary>
    /// Guards Items, _primaryChild and the slave list during measure, arrange, child swaps and
    /// disposal.
    /// </summary>
    private readonly object _syncRoot = new();

    /// <summary>
    /// Extra elements shown over the video, with Width, Height and transforms bound to the current
    /// primary child; set only at construction and empty for the XAML constructor.
    /// </summary>
    private readonly FrameworkElement[] _slaveElements;

    /// <summary>
    /// Callbacks run by ForceRenderUpdate whenever a new primary child is installed; entries are
    /// added and removed through RegisterUpdateRequest.
    /// </summary>
    private readonly List<Action> _requestUpdate = new();
    private bool _isDisposed;
    private FrameworkElement _primaryChild;

    /// <summary>
    /// Stays null until a value is assigned; while it is null, becoming visible does not create a
    /// presenter.
    /// </summary>
    private bool? _useDxRendering;
    public bool? UseDxRendering
    {
        get => this._useDxRendering;
        set
        {
            if (!value.HasValue)
            {
                throw new InvalidOperationException("Null not allowed. Specify true or false.");
            }

            var overrideDxRendering = value.Value;
            // Also rebuilds when no presenter exists, so assigning the same mode again after the
            // element was hidden still produces one.
            if (_useDxRendering != overrideDxRendering || this._videoPresenter is null)
            {
                _useDxRendering = overrideDxRendering;

                UpdateVideoPresenter(overrideDxRendering);
            }
        }
    }

    private VideoPresenterWPF _videoPresenter;
    public IVideoPresenter VideoPresenter => _videoPresenter;
    private readonly IApplicationPaths _applicationPaths;

    [Obsolete("Do not use this constructor directly, only expected to be used by XAML.")]
    public VideoSinkElementWPF()
    {
        // The XAML path leaves UseDxRendering unset, so no presenter exists until that property is
        // assigned.
        _applicationPaths = ApplicationPaths.FromRegistry();
        this._primaryChild = new FrameworkElement();
        this._slaveElements = Array.Empty<FrameworkElement>();

        VerticalAlignment = VerticalAlignment.Center;
        HorizontalAlignment = HorizontalAlignment.Center;
        UpdatePrimaryChild(this._primaryChild);

        IsVisibleChanged += HandleIsVisibleChanged;
    }

    public VideoSinkElementWPF(IApplicationPaths applicationPaths, bool useDxRendering, params FrameworkElement[] slaveElements)
    {
        _applicationPaths = applicationPaths;
        _primaryChild = new FrameworkElement();
        _slaveElements = slaveElements ?? Array.Empty<FrameworkElement>();

        VerticalAlignment = VerticalAlignment.Center;
        HorizontalAlignment = HorizontalAlignment.Center;
        // The setter creates the presenter and makes it the primary child, replacing the
        // placeholder before the placeholder was ever added to Items.
        UseDxRendering = useDxRendering;

        // _primaryChild is already the presenter here, so this removes and reinserts it at index
        // 0, rebinds the slaves and runs the update callbacks a second time.
        UpdatePrimaryChild(_primaryChild);

        if (slaveElements is not null)
        {
            foreach (var slave in slaveElements)
            {
                // A WPF element can have only one logical parent, so each slave is detached first
                // and then added after the primary child.
                slave.Parent?.RemoveChild(slave);
                Items.Add(slave);
            }
        }

        IsVisibleChanged += HandleIsVisibleChanged;
    }

    public void Dispose() => Dispose(true);

    public void ForceRenderUpdate()
    {
        foreach (var request in _requestUpdate)
        {
            request();
        }
    }

    public IDisposable RegisterUpdateRequest(Action requestUpdate)
    {
        _requestUpdate.Add(requestUpdate);

        // Disposing the returned handle removes this delegate from the list; a delegate registered
        // twice needs two disposals.
        return Disposable.Create(_requestUpdate, a => a.Remove(requestUpdate));
    }

    protected override Size ArrangeOverride(Size sizeFinal)
    {
        // After the base arrange, every child gets the full final rectangle so the slaves cover
        // the video exactly.
        base.ArrangeOverride(sizeFinal);

        lock (_syncRoot)
        {
            foreach (var element in _slaveElements)
            {
                element.Arrange(new Rect(0, 0, sizeFinal.Width, sizeFinal.Height));
            }

            _primaryChild?.Arrange(new Rect(0, 0, sizeFinal.Width, sizeFinal.Height));
        }

        return sizeFinal;
    }

    protected override Size MeasureOverride(Size sizeAvailable)
    {
        base.MeasureOverride(sizeAvailable);
        lock (_syncRoot)
        {
            foreach (var element in _slaveElements)
            {
                element.Measure(sizeAvailable);
            }

            _primaryChild?.Measure(sizeAvailable);

            // The desired size comes from the primary child alone; slaves are measured but never
            // widen the control.
            return _primaryChild?.DesiredSize ?? Size.Empty;
        }
    }

    private void Dispose(bool isDisposing)
    {
        try
        {
            if (this._isDisposed)
            {
                return;
            }

            if (isDisposing)
            {
                // Items belongs to the UI thread, so slave removal is marshalled through the
                // dispatcher; the later steps run on the calling thread.
                Dispatcher.Invoke(() =>
                {
                    lock (this._syncRoot)
                    {
                        foreach (var slave in this._slaveElements)
                        {
                            Items.Remove(slave);
                        }
                    }
                });

                IsVisibleChanged -= this.HandleIsVisibleChanged;

                // A null primary child also clears the slave bindings, because UpdateBinding with
                // a null source removes them.
                UpdatePrimaryChild(null);

                this._videoPresenter?.Dispose();
                this._videoPresenter = null;

                _applicationPaths.Dispose();
            }
        }
        finally
        {
            // Set in finally so a second call returns early even if a step above threw.
            _isDisposed = true;
        }
    }

    private void HandleIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // When the element is hidden the presenter is disposed and removed; when it is shown, a
        // new one is built only if a mode has been set.
        if (!(bool)e.NewValue)
        {
            _videoPresenter?.Dispose();
            _videoPresenter = null;
            UpdatePrimaryChild(_videoPresenter);
        }
        else if (_videoPresenter is null && _useDxRendering.HasValue)
        {
            UpdateVideoPresenter(_useDxRendering.Value);
        }
    }

    private void UpdateBinding(FrameworkElement source, FrameworkElement slave)
    {
        if (slave is null)
        {
            throw new ArgumentNullException(nameof(slave));
        }
        if (source is null)
        {
            // A null source removes all four bindings instead of binding them to nothing.
            BindingOperations.ClearBinding(slave, WidthProperty);
            BindingOperations.ClearBinding(slave, HeightProperty);
            BindingOperations.ClearBinding(slave, LayoutTransformProperty);
            BindingOperations.ClearBinding(slave, RenderTransformProperty);

            return;
        }

        // ActualWidth and ActualHeight make each slave follow the rendered size of the primary
        // child rather than its requested size.
        var widthBinding = new System.Windows.Data.Binding("ActualWidth") { Source = source };
        var heightBinding = new System.Windows.Data.Binding("ActualHeight") { Source = source };

        slave.SetBinding(WidthProperty, widthBinding);
        slave.SetBinding(HeightProperty, heightBinding);

        // Transforms are bound as well, so scaling or rotation of the video applies equally to the
        // overlays.
        var layoutBinding = new System.Windows.Data.Binding("LayoutTransform") { Source = source };
        slave.SetBinding(LayoutTransformProperty, layoutBinding);

        var renderBinding = new System.Windows.Data.Binding("RenderTransform") { Source = source };
        slave.SetBinding(RenderTransformProperty, renderBinding);
    }

    private void UpdatePrimaryChild(FrameworkElement child)
    {
        Dispatcher.Invoke(() =>
        {
            lock (_syncRoot)
            {
                // The old child is removed only if it is actually in Items, which covers the
                // placeholder that was never added.
                if (this._primaryChild is not null && Items.Contains(this._primaryChild))
                {
                    Items.Remove(this._primaryChild);
                }

                this._primaryChild = child;

                if (this._primaryChild is not null)
                {
                    // Index 0 keeps the video ahead of every slave item.
                    Items.Insert(0, this._primaryChild);
                }

                foreach (var slave in this._slaveElements)
                {
                    UpdateBinding(this._primaryChild, slave);
                }
            }

            InvalidateMeasure();
        });

        // Callbacks run after the dispatcher call and only when a child was installed, so clearing
        // the child does not request a render.
        if (child is not null)
        {
            ForceRenderUpdate();
        }
    }

    private void UpdateVideoPresenter(bool useDx)
    {
        // The old presenter is disposed before its replacement is created, so the two never exist
        // together.
        this._videoPresenter?.Dispose();
        this._videoPresenter = new VideoPresenterRenderSource(this._applicationPaths, useDx);
        UpdatePrimaryChild(this._videoPresenter);
    }
}
