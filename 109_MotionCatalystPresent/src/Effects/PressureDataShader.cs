/*
 * Wraps a compiled pixel shader in a WPF effect. The input brush goes in as sampler 0 and a
 * palette brush as sampler 1. SnapColorLevels and UseColorSnapping are uploaded as constants in
 * registers 1 and 2. Callers never set the palette sampler directly: assigning
 * LinearGradientPalette makes its change handler rasterise the gradient onto a 256×1 rectangle,
 * wrap that in a VisualBrush and store it in the private Palette property.
 */
using MelraLin.WpfFramework.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.ComponentModel;

namespace MotionCatalyst.Present.Effects;

public class PressureDataShader : ShaderEffect
{
    public PressureDataShader()
    {
        PixelShader = new PixelShader
        {
            UriSource = new Uri("/MotionCatalyst.Present;component/Effects/PressureDataShader.ps", UriKind.Relative)
        };

        // Constant callbacks only run when a value changes. These calls push the current values
        // into the shader at construction, so register 1 holds the default 10.0 before
        // SnapColorLevels is ever set.
        UpdateShaderValue(InputProperty);
        UpdateShaderValue(SnapColorLevelsProperty);
        UpdateShaderValue(UseColorSnappingProperty);
        UpdateShaderValue(PaletteProperty);
    }

    public Brush? Input
    {
        get => (Brush?)GetValue(InputProperty);
        set => SetValue(InputProperty, value);
    }

    [Category("Appearance")]
    public double SnapColorLevels
    {
        get => (double)GetValue(SnapColorLevelsProperty);
        set => SetValue(SnapColorLevelsProperty, value);
    }

    [Category("Appearance")]
    public float UseColorSnapping
    {
        get => (float)GetValue(UseColorSnappingProperty);
        set => SetValue(UseColorSnappingProperty, value);
    }

    /// <summary>
    /// Palette is write-only and private. It is assigned only by
    /// HandleLinearGradientPalettePropertyChanged, so its sampler always holds either null or a
    /// brush built from a gradient.
    /// </summary>
    [Category("Appearance")]
    private VisualBrush? Palette
    {
        set => SetValue(PaletteProperty, value);
    }

    [Category("Appearance")]
    public LinearGradientBrush? LinearGradientPalette
    {
        get => (LinearGradientBrush?)GetValue(LinearGradientPaletteProperty);
        set => SetValue(LinearGradientPaletteProperty, value);
    }

    public static readonly DependencyProperty InputProperty =
        RegisterPixelShaderSamplerProperty(
            "Input",
            typeof(PressureDataShader),
            0);

    /// <summary>
    /// The helper's typed change arguments are rebuilt as WPF's DependencyPropertyChangedEventArgs
    /// so the stock constant callback for register 1 can upload the new value.
    /// </summary>
    public static readonly DependencyProperty SnapColorLevelsProperty =
        For<PressureDataShader>.Register(v => v.SnapColorLevels,
            defaultValue: 10.0,
            changedCallback: (o, v) => PixelShaderConstantCallback(1)(o, new DependencyPropertyChangedEventArgs(v.Property, v.OldValue, v.NewValue)));

    public static readonly DependencyProperty UseColorSnappingProperty =
        For<PressureDataShader>.Register(v => v.UseColorSnapping,
            defaultValue: 1.0f,
            changedCallback: (o, v) => PixelShaderConstantCallback(2)(o, new DependencyPropertyChangedEventArgs(v.Property, v.OldValue, v.NewValue)));

    public static readonly DependencyProperty PaletteProperty =
        RegisterPixelShaderSamplerProperty(
            "Palette",
            typeof(PressureDataShader),
            1);

    /// <summary>
    /// The default is null, so the palette sampler stays empty until a gradient is assigned.
    /// </summary>
    public static readonly DependencyProperty LinearGradientPaletteProperty = For<PressureDataShader>.Register(
        v => v.LinearGradientPalette,
        defaultValue:null,
        changedCallback: HandleLinearGradientPalettePropertyChanged);

    private static void HandleLinearGradientPalettePropertyChanged(
        PressureDataShader? d, 
        DependencyPropertyChangedEventArgs<LinearGradientBrush?> e)
    {
        if (d is null) return;
        // Clearing the gradient also clears the palette sampler, rather than leaving the previous
        // strip in place.
        if (e.NewValue is null)
        {
            d.Palette = null;
            return;
        }

        // Create an immutable copy to safely share and freeze it for better performance and safety
        var immutableBrush = e.NewValue.Clone();
        // The clone is frozen, so later edits to the caller's gradient do not reach the rectangle.
        // A frozen brush also cannot change under the renderer.
        immutableBrush.Freeze();

        // Wrap in a Rectangle and VisualBrush
        var rect = new Rectangle
        {
            Fill = immutableBrush,
            Width = 256,
            Height = 1
        };

        // The gradient is painted as a strip 256 units wide and 1 unit high, and that strip is
        // what sampler 1 receives.
        d.Palette = new VisualBrush(rect);
    }
}
