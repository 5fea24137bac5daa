/*
 * Follows the same sampler and constant layout as PressureDataShader: input at sampler 0, palette
 * at sampler 1 and SnapColorLevels in register 1. Here the palette is any brush passed straight to
 * the shader, with no snapping flag and no gradient conversion. The shader is loaded as a resource
 * from the TelnoRen.Present.Effects assembly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MelraLin.WpfFramework.Helpers;

namespace MotionCatalyst.Present.Effects;

public class PressureDataShaderAlphaLowLevels : ShaderEffect
{
    public PressureDataShaderAlphaLowLevels()
    {
        PixelShader = new PixelShader
        {
            UriSource = new Uri("/TelnoRen.Present.Effects;component/" +
                                "PressureDataShaderAlphaLowLevels.ps", UriKind.Relative)
        };

        // Pushes current values, including the 10.0 default, into the shader, because constant
        // callbacks fire only on later changes.
        UpdateShaderValue(InputProperty);
        UpdateShaderValue(SnapColorLevelsProperty);
        UpdateShaderValue(PaletteProperty);
    }

    public Brush? Input
    {
        get => (Brush?)GetValue(InputProperty);
        set => SetValue(InputProperty, value);
    }

    public double SnapColorLevels
    {
        get => (double)GetValue(SnapColorLevelsProperty);
        set => SetValue(SnapColorLevelsProperty, value);
    }

    /// <summary>
    /// Whatever brush is assigned is sampled as is. Unlike PressureDataShader, nothing here
    /// rasterises or freezes it.
    /// </summary>
    public Brush? Palette
    {
        get => (Brush?)GetValue(PaletteProperty);
        set => SetValue(PaletteProperty, value);
    }

    public static readonly DependencyProperty InputProperty =
        RegisterPixelShaderSamplerProperty(
            "Input",
            typeof(PressureDataShaderAlphaLowLevels),
            0);

    public static readonly DependencyProperty SnapColorLevelsProperty =
        For<PressureDataShaderAlphaLowLevels>.Register(
            v => v.SnapColorLevels,
            defaultValue: 10.0,
            changedCallback: (o, v) => PixelShaderConstantCallback(1)(o, new DependencyPropertyChangedEventArgs(v.Property, v.OldValue, v.NewValue)));

    public static readonly DependencyProperty PaletteProperty =
        RegisterPixelShaderSamplerProperty(
            "Palette",
            typeof(PressureDataShaderAlphaLowLevels),
            1);
}
