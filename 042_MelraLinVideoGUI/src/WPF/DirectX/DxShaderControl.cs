/*
 * Draws an animated Direct3D 11 pixel shader as a WPF element, rendering into textures that
 * DxImageSource presents. Setting ThemeBrush fills the colour placeholders of
 * DefaultShaderTemplate and stores the result in ShaderSource, whose change callback hands the
 * text to DxShaderRenderer to compile; a failed compile collapses the control and logs the error.
 * Each arrange resizes the renderer's pipeline to the final size divided by DownsampleRatio. Each
 * OnRender flushes the device, swaps to the next texture, gives it to the image source, renders
 * into it and draws the image over the whole RenderSize. Changes to ShaderTime are forwarded to
 * the renderer as the shader's time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Filtering;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.WpfFramework.Helpers;
using MotionCatalyst.Installation.Windows;
using MotionCatalyst.Logging;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities.Ref;
using Device = SharpDX.Direct3D11.Device;

namespace MelraLin.Video.GUI.WPF.DirectX;

public sealed partial class DxShaderControl : FrameworkElement, IDisposable
{
    /// <summary>
    /// The callback passes each new source to the renderer; AffectsRender then schedules another
    /// OnRender.
    /// </summary>
    public static readonly DependencyProperty ShaderSourceProperty = For<DxShaderControl>.Register(v => v.ShaderSource, defaultValue: null!, FrameworkPropertyMetadataOptions.AffectsRender, (o, v) => o.UpdateShaderSource(v.NewValue));

    /// <summary>
    /// Each new time reaches the renderer and, through AffectsRender, triggers another OnRender, so
    /// animating this property drives the frames.
    /// </summary>
    public static readonly DependencyProperty ShaderTimeProperty = For<DxShaderControl>.Register(v => v.ShaderTime, defaultValue: 0.0, FrameworkPropertyMetadataOptions.AffectsRender, (o, v) => o.UpdateShaderTime(v));

    /// <summary>
    /// Coerced into the range 0.25 to 4.0; AffectsArrange reruns ArrangeOverride so the pipeline is
    /// resized, while the change callback itself does nothing.
    /// </summary>
    public static readonly DependencyProperty DownsampleRatioProperty = For<DxShaderControl>.Register(v => v.DownsampleRatio, 1.0, flags: FrameworkPropertyMetadataOptions.AffectsArrange, (_, _) => { }, coerceCallback: (_, e) => e.Clamp(0.25, 4.0));

    public static readonly DependencyProperty ThemeBrushProperty = For<DxShaderControl>.Register(v => v.ThemeBrush, defaultValue: null!, FrameworkPropertyMetadataOptions.AffectsRender, (o, v) => o.OnThemeBrushChanged(v));

    /// <summary>
    /// Taken by Dispose so that concurrent calls release the resources only once.
    /// </summary>
    private readonly Lock _syncRoot = new();
    /// <summary>
    /// The control's own share of the device; the renderer receives a separate share from Share and
    /// disposes that one itself.
    /// </summary>
    private readonly Ref<Device> _device;
    private readonly DxImageSource _dxImageSource;
    private readonly DxShaderRenderer _dxShaderRenderer;
    private bool _isDisposed;

    public DxShaderControl()
    {
        // BgraSupport matches the B8G8R8A8_UNorm surfaces the renderer creates; SingleThreaded
        // turns off the runtime's internal locking, so access is serialized by the explicit locks
        // on the device and its immediate context.
        _device = DeviceFactory.Create(flags: DeviceCreationFlags.BgraSupport | DeviceCreationFlags.SingleThreaded);
        _dxImageSource = new DxImageSource();
        // This handler only logs availability changes, and Dispose removes it.
        _dxImageSource.IsFrontBufferAvailableChanged += OnIsFrontBufferAvailableChanged;

        var app = new AppRegistryService();
        var directoryInfo = ResolveShaderCacheDirectory(app);
        var shaderCache = Filtering.DirectX.EffectSystem.ShaderCompiler.Get(directoryInfo);
        // B8G8R8A8_UNorm is the one entry in DxImageSource.AcceptableFormats and maps to A8R8G8B8
        // for Direct3D 9.
        _dxShaderRenderer = new DxShaderRenderer(_device.Share(), Format.B8G8R8A8_UNorm, shaderCache);
    }

    internal static DirectoryInfo ResolveShaderCacheDirectory(IAppRegistryService registryService)
    {
        try
        {
            return ApplicationPaths.FromRegistry(registryService).TempDir;
        }
        catch (AppRegistryKeyNotFoundException e)
        {
            // Only a missing registry key falls back, to TelnoRen\ShaderCache under the temp path,
            // with a warning; any other exception propagates.
            var fallback = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "TelnoRen", "ShaderCache"));
            Log.Video.Warn(e, "Application registry key missing, using fallback shader cache directory");
            return fallback;
        }
    }

    private string ShaderSource
    {
        // A null value reads as an empty string.
        get => (string?) GetValue(ShaderSourceProperty) ?? string.Empty;
        set => SetValue(ShaderSourceProperty, value);
    }

    public double ShaderTime
    {
        get => (double?) GetValue(ShaderTimeProperty) ?? 0;
        set => SetValue(ShaderTimeProperty, value);
    }

    private double DownsampleRatio
    {
        get => (double?) GetValue(DownsampleRatioProperty) ?? 1;
        set => SetValue(DownsampleRatioProperty, value);
    }

    public SolidColorBrush? ThemeBrush
    {
        private get => (SolidColorBrush?) GetValue(ThemeBrushProperty);
        set => SetValue(ThemeBrushProperty, value);
    }

    /// <summary>
    /// HLSL whose entry point PS matches the name DxShaderRenderer compiles; {RED}, {GREEN},
    /// {BLUE}, {RED2} and {GREEN2} are replaced as plain text by ParameterizeShaderTemplate, and
    /// the constant buffer expects time, resolution and aspect, which DxShaderRenderer.ShaderTime
    /// writes as Time, ResX, ResY and Aspect.
    /// </summary>
    private static string DefaultShaderTemplate => @"
cbuffer Parameters : register(b0)
{
    float  iTime;       // in seconds
    float2 iResolution; // viewport resolution (in pixels)
    float  iAspect;     // cached aspect of viewport
}

struct VS_IN
{
    float4 Position : POSITION;
    float2 UV : TEXCOORD0;
};

struct VS_OUT
{
    float4 Position : SV_POSITION;
    float2 UV : TEXCOORD0;
};

static const float3 top = float3(31.0 / 255.0, 31.0 / 255.0, 31.0 / 255.0);
static const float3 bottom = float3(31.0 / 255.0, 31.0 / 255.0, 31.0 / 255.0);
static const float widthFactor = 1.5;

float3 calcSine(float2 uv, float speed,
              float frequency, float amplitude, float shift, float offset,
              float3 color, float width, float exponent, bool dir)
{
    float angle = iTime * speed * frequency * -1.0 + (shift + uv.x) * 2.5;

    float y = sin(angle) * amplitude + offset;
    float clampY = clamp(0.0, y, y);
    float diffY = y - uv.y;

    float dsqr = distance(y, uv.y);
    float scale = 0.5;

    if (dir && diffY > 0.0)
    {
        dsqr = dsqr * 4.0;
    }
    else if (!dir && diffY < 0.0)
    {
        dsqr = dsqr * 4.0;
    }

    scale = pow(smoothstep(width * widthFactor, 0.0, dsqr), exponent);

    return min(color * scale, color);
}

float4 PS(VS_OUT IN) : SV_Target
{
    float2 uv = 1.0 - IN.UV;
    float3 color = float3(lerp(bottom, top, uv.y));

    static const float R = {RED};// 141.0 / 255.0;
    static const float G = {GREEN};//198.0 / 255.0;
    static const float B = {BLUE};//63.0 / 255.0;
    static const float R2 = {RED2};//210.0 / 255.0;
    static const float G2 = {GREEN2};//242.0 / 255.0;

    color += calcSine(uv, 0.08, 0.40, 0.2, 0.1, 0.4, float3(R, G, B), 0.1, 15.0, false);
    color += calcSine(uv, 0.38, 0.40, 0.15, 0.2, 0.5, float3(R2, G2, B), 0.1, 23.0, false);
    color += calcSine(uv, 0.15, 0.60, 0.15, 0.3, 0.5, float3(R, G, B), 0.1, 23.0, false);

    color += calcSine(uv, 0.05, 0.26, 0.07, 0.4, 0.3, float3(R2, G2, B), 0.15, 17.0, true);
    color += calcSine(uv, 0.15, 0.36, 0.07, 0.5, 0.3, float3(R, G, B), 0.15, 17.0, true);
    color += calcSine(uv, 0.2, 0.46, 0.07, 0.6, 0.3, float3(R2, G2, B), 0.1, 23.0, true);
    color += calcSine(uv, 0.12, 0.58, 0.05, 0.7, 0.3, float3(R, G, B), 0.1, 15.0, true);

    return float4(color, 1.0);
}

";

    private void Invalidate()
    {
        // The flush submits queued commands before the texture is handed to Direct3D 9; the lock
        // serializes use of the single-threaded device.
        lock (_device.Value)
        {
            _device.Value.ImmediateContext.Flush();
        }
        // Swap also points the effect's output at the returned texture, so the image source
        // receives the very texture that the following Render draws into.
        var surface = _dxShaderRenderer.Swap();
        var texture2D = surface.TryBorrowTexture();

        // When no texture can be borrowed the default value is passed; the image source is asked
        // to clear its previous texture.
        _dxImageSource.UpdateRenderTarget(texture2D.GetValueOrDefault(), shouldClearPreviousTexture: true);

        _dxShaderRenderer.Render();
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // After Dispose the renderer is not touched and only the base arrange runs.
        if (_isDisposed)
        {
            return base.ArrangeOverride(finalSize);
        }

        // Example: an 800x600 arrange with DownsampleRatio 2 asks for a 400x300 pipeline, which
        // OnRender stretches back over 800x600; a ratio of 0.5 would render at 1600x1200.
        _dxShaderRenderer.UpdatePipeline(new Size(finalSize.Width / DownsampleRatio,
            finalSize.Height / DownsampleRatio));
        return base.ArrangeOverride(finalSize);
    }

    protected override void OnRender(DrawingContext dc)
    {
        if (_isDisposed)
        {
            return;
        }

        // Runs on every render pass, before the image is drawn.
        Invalidate();

        var rect = new Rect(new Point(), RenderSize);
        dc.DrawImage(_dxImageSource, rect);
    }

    private void OnIsFrontBufferAvailableChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (!_dxImageSource.IsFrontBufferAvailable)
        {
            Log.Video.Info("Frontbuffer not available");
        }
        else
        {
            Log.Video.Info("Frontbuffer available");
        }
    }

    /// <summary>
    /// Releases the renderer, the image source and this control's share of the device; later renders draw nothing.
    /// </summary>
    public void Dispose()
    {
        lock (_syncRoot)
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
            _dxImageSource.IsFrontBufferAvailableChanged -= OnIsFrontBufferAvailableChanged;
            _dxShaderRenderer.Dispose();
            _dxImageSource.Dispose();
            _device.Dispose();
        }
    }

    private void UpdateShaderSource(string s)
    {
        // Ignored while collapsed, including after a failed compile, so no new source is compiled
        // until Visibility changes back.
        if (s == null! || Visibility == Visibility.Collapsed)
        {
            return;
        }

        _dxShaderRenderer.ShaderSource = s;
        // ShaderError is null after a successful compile; otherwise the control hides itself and
        // logs the exception with an empty message.
        if (_dxShaderRenderer.ShaderError != null!)
        {
            Visibility = Visibility.Collapsed;
            Log.Video.Error(_dxShaderRenderer.ShaderError, "");
        }
    }

    private void UpdateShaderTime(DependencyPropertyChangedEventArgs<double> args)
    {
        _dxShaderRenderer.ShaderTime = args.NewValue;
    }

    private void OnThemeBrushChanged(DependencyPropertyChangedEventArgs<SolidColorBrush?> args)
    {
        // A null brush leaves the current shader unchanged.
        if (args.NewValue is null)
            return;

        // Each brush change rebuilds the whole source, and assigning it to ShaderSource recompiles
        // through the change callback; an identical string raises no change and is not recompiled.
        string parameterized =
            ParameterizeShaderTemplate(DefaultShaderTemplate, new ShaderColors(args.NewValue));

        ShaderSource = parameterized;
    }

    /// <summary>
    /// The "F" format with the invariant culture gives a period and two decimals, so 0.8 becomes
    /// "0.80" and 0.4424 rounds to "0.44"; a culture using a comma separator would produce invalid
    /// HLSL.
    /// </summary>
    private static string ParameterizeShaderTemplate(string template, ShaderColors colors)
    {
        string r = colors.Red.ToString("F", CultureInfo.InvariantCulture);
        string g = colors.Green.ToString("F", CultureInfo.InvariantCulture);
        string b = colors.Blue.ToString("F", CultureInfo.InvariantCulture);
        string r2 = colors.Red2.ToString("F", CultureInfo.InvariantCulture);
        string g2 = colors.Green2.ToString("F", CultureInfo.InvariantCulture);

        // Replacing {RED} first leaves {RED2} intact, because the closing brace must follow
        // directly; {BLUE} serves both colour sets.
        return template
            .Replace("{RED}", r)
            .Replace("{GREEN}", g)
            .Replace("{BLUE}", b)
            .Replace("{RED2}", r2)
            .Replace("{GREEN2}", g2);
    }
}

/// <summary>
/// Derives the shader's two line colours from a brush colour dimmed to 80 percent.
/// </summary>
public sealed class ShaderColors
{
    public ShaderColors(SolidColorBrush themeBrush)
    {
        var intensity = 0.8f;
        // Only the RGB channels are used; alpha and brush opacity are ignored.
        Red = intensity * themeBrush.Color.R / 255f;
        Green = intensity * themeBrush.Color.G / 255f;
        Blue = intensity * themeBrush.Color.B / 255f;
        // Example: white gives Red, Green and Blue of 0.8; Red2 stays 0.8 because Red never
        // exceeds 0.8, and Green2 is 1.3 * 0.8 = 1.04, clamped to 1.
        Red2 = Math.Min(1 * Red, 1);
        Green2 = Math.Min(1.3f* Green, 1);
    }

    public float Red { get; }
    public float Green { get; }
    public float Blue { get; }
    public float Red2 { get; }
    public float Green2 { get; }
}
