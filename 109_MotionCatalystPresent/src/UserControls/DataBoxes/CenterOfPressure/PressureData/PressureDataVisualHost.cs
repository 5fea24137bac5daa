/*
 * Shows center-of-pressure data in one of two modes, chosen on each render by
 * PressureData.IsLiveData. Live samples are drawn directly by a lazily created
 * PressureDataRenderer; recorded data is drawn from frames prepared by a CacheThreadLoader and
 * picked by Position. The loader builds its renderer from the current PressureData and
 * InterframeData, wraps it in a DrawingGroupFramesCacheEngine through CreateCachedPlaybackFrames,
 * and reports progress into IsLoading. Changing either data property resets the cache, and
 * changing InterframeData also drops the live renderer. The desired size is the sensitive area in
 * millimetres.
 */
using System;
using MotionCatalyst.Logging;
using MotionCatalyst.Present.UserControls.DataBoxes.CacheEngine;
using MotionCatalyst.Present.UserControls.DataBoxes.Graph;
using TelnoRen.ViewModel.Interfaces;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using MelraLin.WpfFramework.Helpers;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.PressureData;

public sealed class PressureDataVisualHost : FrameworkElement
{

    private readonly CacheThreadLoader<DrawingGroupFramesCacheEngine<PressureDataVisualFrameData,
        PressureDataVisualInterframeData, DrawingGroup, Size>, PressureDataRenderer, Size, DrawingGroup, PressureDataVisualFrameData,
        PressureDataVisualInterframeData> _cacheLoader;

    private PressureDataRenderer? _liveRenderer = null;

    public PressureDataVisualHost()
    {
        // The renderer factory reads PressureData and InterframeData when it is invoked, so a
        // cache built after a reset sees the current values. The loading callback goes through
        // Dispatcher.BeginInvoke because IsLoading is a dependency property and can only be set on
        // the thread that owns this element.
        _cacheLoader = new CacheThreadLoader<DrawingGroupFramesCacheEngine<PressureDataVisualFrameData, PressureDataVisualInterframeData, DrawingGroup, Size>, PressureDataRenderer, Size, DrawingGroup, PressureDataVisualFrameData, PressureDataVisualInterframeData>(
            _ => new PressureDataRenderer(PressureData, InterframeData),
            CreateCachedPlaybackFrames,
            isLoading => Dispatcher.BeginInvoke(() => IsLoading = isLoading)
        );

        // Aliased edges are drawn without anti-aliasing, so adjacent shapes meet without blended
        // seams.
        RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        RenderOptions.SetCachingHint(this, CachingHint.Cache);
    }

    private void ResetCache()
    {
        // A null PressureData resets with pre-caching turned off.
        _cacheLoader.Reset(PressureData?.PreCacheData ?? false);
    }

    #region Dependency Properties###########################################

    public static readonly DependencyProperty PressureDataProperty =
        For<PressureDataVisualHost>.Register(v => v.PressureData, (PressureVisualHostData?)null,
            flags: FrameworkPropertyMetadataOptions.AffectsRender,
            changedCallback: (d, _) => d?.ResetCache());

    public static readonly DependencyProperty InterframeDataProperty =
        For<PressureDataVisualHost>.Register(v => v.InterframeData, (PressureDataVisualInterframeData?)null,
            flags: FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure,
            changedCallback: (d, _) =>
            {
                d?.ResetCache();
                // The live renderer keeps the interframe data it was built with, so it is built
                // anew; a new live sample alone keeps it and its cell geometry.
                if (d is not null) d._liveRenderer = null;
            });

    /// <summary>
    /// Position has no callback: the AffectsRender flag alone re-runs OnRender, which selects the
    /// frame for the new time.
    /// </summary>
    public static readonly DependencyProperty PositionProperty =
        For<PressureDataVisualHost>.Register(v => v.Position, TimeSpan.Zero,
            flags: FrameworkPropertyMetadataOptions.AffectsRender);

    public static readonly DependencyProperty IsLoadingProperty =
        For<PressureDataVisualHost>.Register<bool>(x => x.IsLoading, false,
            flags: FrameworkPropertyMetadataOptions.AffectsRender);

    #endregion

    [Category("Data")]
    public PressureVisualHostData? PressureData
    {
        get => (PressureVisualHostData?)GetValue(PressureDataProperty);
        set => SetValue(PressureDataProperty, value);
    }

    [Category("Data")]
    public PressureDataVisualInterframeData? InterframeData
    {
        get => (PressureDataVisualInterframeData?)GetValue(InterframeDataProperty);
        set => SetValue(InterframeDataProperty, value);
    }

    [Category("Data")]
    public TimeSpan Position
    {
        get => (TimeSpan?)GetValue(PositionProperty) ?? default;
        set => SetValue(PositionProperty, value);
    }

    public bool IsLoading
    {
        get => (bool?)GetValue(IsLoadingProperty) ?? false;
        set => SetValue(IsLoadingProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var interFrameData = InterframeData;
        if (interFrameData == null)
            return default;

        // Millimetres are used directly as device-independent units, so a 400 × 600 mm area asks
        // for 400 × 600; without interframe data the desired size is 0 × 0.
        return new Size(interFrameData.SensitiveAreaRect.Size.X.Millimeters, interFrameData.SensitiveAreaRect.Size.Y.Millimeters);
    }

    protected override void OnRender(DrawingContext dc)
    {
        // Missing data clears the cache and draws nothing.
        if (PressureData == null || InterframeData == null)
        {
            ResetCache();
            return;
        }

        if (PressureData.IsLiveData)
        {
            // Lazy create live renderer on first live data render
            _liveRenderer ??= new PressureDataRenderer(PressureData, InterframeData);
            _liveRenderer.DrawLiveSample(dc, PressureData, RenderSize);
        }
        else
        {
            DrawCachedData(dc, Position, RenderSize);
        }
    }

    private DrawingGroupFramesCacheEngine<PressureDataVisualFrameData, PressureDataVisualInterframeData, DrawingGroup, Size> CreateCachedPlaybackFrames(
        PressureDataRenderer pressureDataRenderer, Size size, System.Threading.CancellationToken arg3
        ) =>
        new(
            pressureDataRenderer.RenderFrame, pressureDataRenderer.FrameData, pressureDataRenderer.InterframeData
        );

    private void DrawCachedData(DrawingContext dc, TimeSpan time, Size renderSize)
    {
        try
        {
            // PressureData is non-null here, because OnRender returns early when it is null.
            var cacheLoaderState =
                _cacheLoader.Get(RenderSize, PressureData!.PreCacheData);
            // A null frame result draws nothing for this render.
            var renderFrameArt = cacheLoaderState.GetFrameArt(time, renderSize);
            if (renderFrameArt != null)
                dc.DrawDrawing(renderFrameArt);
        }
        catch (Exception e)
        {
            // Failures while fetching or drawing a frame are logged as warnings, so they do not
            // propagate out of OnRender.
            Log.Present.Warn(e);
        }
    }
}
