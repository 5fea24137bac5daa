/*
 * Two WPF pixel-shader effects feed the element's rendered image into sampler 0 and a palette
 * brush into sampler 1, with SnapColorLevels passed as shader constant register 1. The second
 * effect also passes UseColorSnapping in register 2 and turns any assigned LinearGradientBrush
 * into a one-row VisualBrush that fills its palette sampler. Each constructor loads a compiled .ps
 * resource by relative pack path, then pushes every shader-bound property so registers and
 * samplers hold their defaults from the start. A separate helper builds absolute pack URIs from
 * the assembly's short name, cached on first use.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace TelnoRen.Present.Effects
{
    public class PressureDataShaderAlphaLowLevels : ShaderEffect
    {

        #region Constructors
        public PressureDataShaderAlphaLowLevels()
        {
            PixelShader pixelShader = new PixelShader();
            // The relative URI names the assembly explicitly, so it resolves to that assembly's
            // embedded resource whichever assembly creates the effect.
            pixelShader.UriSource = new Uri("/TelnoRen.Present.Effects;component/PressureDataShaderAlphaLowLevels.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            // Default values never raise the change callbacks, so without these calls the shader
            // would see zeroed constants and empty samplers until each property was first set.
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(SnapColorLevelsProperty);
            UpdateShaderValue(PaletteProperty);

        }
        #endregion


        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public double SnapColorLevels
        {
            get { return (double)GetValue(SnapColorLevelsProperty); }
            set { SetValue(SnapColorLevelsProperty, value); }
        }

        public Brush Palette
        {
            get { return (Brush)GetValue(PaletteProperty); }
            set { SetValue(PaletteProperty, value); }
        }

        public readonly static DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(PressureDataShaderAlphaLowLevels), 0);

        /// <summary>
        /// The double default 10.0 reaches register 1 through PixelShaderConstantCallback, which
        /// WPF sends to the shader as a float.
        /// </summary>
        public static readonly DependencyProperty SnapColorLevelsProperty = DependencyProperty.Register(
            "SnapColorLevels", typeof (double), typeof (PressureDataShaderAlphaLowLevels),
            new UIPropertyMetadata(10.0, PixelShaderConstantCallback(1))
            );

        // Dependency property registration for the Palette property.
        // Depending on your scenario, you can use a sampler to reference an existing brush...
        public readonly static DependencyProperty PaletteProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Palette", typeof(PressureDataShaderAlphaLowLevels), 1);

    }


    internal static class EffectLibrary
    {
        /// <summary>
        /// Stays null until AssemblyShortName is first read, then holds the result for later calls.
        /// </summary>
        private static string _assemblyShortName;

        public static Uri MakePackUri(string relativeFile)
        {
            string uriString = "pack://application:,,,/" + AssemblyShortName + ";component/" + relativeFile;
            return new Uri(uriString);
        }

        private static string AssemblyShortName
        {
            get
            {
                if (_assemblyShortName == null)
                {
                    // Assembly.ToString gives the display name "Name, Version=..., Culture=...,
                    // PublicKeyToken=...", so the text before the first comma is the short name.
                    System.Reflection.Assembly a = typeof(EffectLibrary).Assembly;

                    // Pull out the short name.
                    _assemblyShortName = a.ToString().Split(',')[0];
                }

                return _assemblyShortName;
            }
        }
    }



    public class PressureDataShader : ShaderEffect
    {

        #region Constructors
        /// <summary>
        /// Same set-up as the other effect, with one more constant register to initialise.
        /// </summary>
        public PressureDataShader()
        {
            PixelShader pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri("/TelnoRen.Present.Effects;component/PressureDataShader.ps", UriKind.Relative);
            this.PixelShader = pixelShader;

            UpdateShaderValue(InputProperty);
            UpdateShaderValue(SnapColorLevelsProperty);
            UpdateShaderValue(UseColorSnappingProperty);
            UpdateShaderValue(PaletteProperty);

        }
        #endregion


        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        [System.ComponentModel.Category("Appearance")]
        public double SnapColorLevels
        {
            get { return (double)GetValue(SnapColorLevelsProperty); }
            set { SetValue(SnapColorLevelsProperty, value); }
        }

        [System.ComponentModel.Category("Appearance")]
        public float UseColorSnapping
        {
            get { return (float)GetValue(UseColorSnappingProperty); }
            set { SetValue(UseColorSnappingProperty, value); }
        }

        /// <summary>
        /// Palette has no access modifier and is therefore private, so outside code fills sampler 1
        /// through LinearGradientPalette or the public PaletteProperty.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        VisualBrush Palette
        {
            get { return (VisualBrush)GetValue(PaletteProperty); }
            set { SetValue(PaletteProperty, value); }
        }


        public readonly static DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(PressureDataShader), 0);

        public static readonly DependencyProperty SnapColorLevelsProperty = DependencyProperty.Register(
            "SnapColorLevels", typeof (double), typeof (PressureDataShader),
            new UIPropertyMetadata(10.0, PixelShaderConstantCallback(1))
            );

        /// <summary>
        /// The default must be a float literal to match the registered float type; a double default
        /// would make Register throw.
        /// </summary>
        public static readonly DependencyProperty UseColorSnappingProperty = DependencyProperty.Register(
            "UseColorSnapping", typeof (float), typeof (PressureDataShader),
            new UIPropertyMetadata(1.0f, PixelShaderConstantCallback(2))
            );

        // Dependency property registration for the Palette property.
        // Depending on your scenario, you can use a sampler to reference an existing brush...
        public readonly static DependencyProperty PaletteProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Palette", typeof(PressureDataShader), 1);


        // ...or you can convert a dependecy property brush to an VisualBrush and set it here.

        #region Dependency Property: LinearGradientPalette

        public static readonly DependencyProperty LinearGradientPaletteProperty =
            DependencyProperty.Register("LinearGradientPalette", typeof(LinearGradientBrush), typeof(PressureDataShader),
            new PropertyMetadata(null, HandleLinearGradientPalettePropertyChanged));


        [System.ComponentModel.Category("Appearance")]
        public LinearGradientBrush LinearGradientPalette
        {
            get { return (LinearGradientBrush)GetValue(LinearGradientPaletteProperty); }
            set { SetValue(LinearGradientPaletteProperty, value); }
        }

        /// <summary>
        /// Runs on every LinearGradientPalette change, including a reset to null, and rebuilds the
        /// palette sampler from the new value.
        /// </summary>
        private static void HandleLinearGradientPalettePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PressureDataShader pda3b = d as PressureDataShader;
            if (pda3b == null)
                return;

            LinearGradientBrush source = e.NewValue as LinearGradientBrush;

            // A null gradient clears sampler 1 rather than leaving the previous palette in place.
            if (source == null)
            {
                pda3b.Palette = null;
            }
            else
            {

                // Cloning and then freezing gives the sampler its own immutable copy, so later
                // edits to the caller's brush do not reach it and the caller's brush stays
                // unfrozen; Freeze throws if the clone cannot be frozen.
                LinearGradientBrush gradClone = source.Clone();
                gradClone.Freeze();

                // The Rectangle is 256 wide and 1 high, so the gradient is drawn as a single strip
                // of 256 pixels, and that strip becomes the texture bound to sampler 1.
                pda3b.Palette = new VisualBrush(new Rectangle()
                                                    {
                                                        Fill = gradClone,
                                                        Width = 256,
                                                        Height = 1
                                                    });
            }
        }
        #endregion


    }
}
