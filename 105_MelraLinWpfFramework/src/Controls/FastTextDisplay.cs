/*
 * Draws Text as a single glyph run straight from OnRender, without a text element. UpdateTypeface
 * builds a typeface from the font properties and caches glyph indices and advance widths for
 * digits, colon and slash. CreateGlyphRun maps each character through these caches and substitutes
 * the '0' glyph for any character outside them. The caches are rebuilt when a font-related
 * property changes, when the control loads and when a template is applied. A change to Text only
 * requests a repaint.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using MelraLin.WpfFramework.Automation;
using MelraLin.WpfFramework.Helpers;

namespace MelraLin.WpfFramework.Controls;

/// <summary>
/// Compares to TextBlock, this class is more lighter. It's good for paint a lot of letters.
/// </summary>
[TemplatePart(Name = "PART_TextBlock", Type = typeof(TextBlock))]
public sealed class FastTextDisplay : Control
{
    /// <summary>
    /// Typeface resolved from the current font properties; every glyph in a run comes from it.
    /// </summary>
    private GlyphTypeface _glyphTypeface;
    /// <summary>
    /// Maps each cached character to its glyph index in _glyphTypeface. Only the characters listed
    /// in UpdateTypeface are present.
    /// </summary>
    private Dictionary<char, ushort> _glyphIndices;
    /// <summary>
    /// Advance width of each cached character, already scaled by FontSize.
    /// </summary>
    private Dictionary<char, double> _advanceWidths;

    #region Constructors
    /// <summary>
    /// The dependency property fields are declared without initializers, so they are assigned here
    /// before any instance exists.
    /// </summary>
    static FastTextDisplay()
    {
        // Text is registered as not data bindable. Its change callback only calls
        // InvalidateVisual.
        TextProperty = For<FastTextDisplay>.RegisterWithMetadata(x => x.Text,
            string.Empty,
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.NotDataBindable, (d, _) =>
            {
                if (d is FastTextDisplay display)
                {
                    display.InvalidateVisual();
                }
            })
            {
                // With these flags off, a change to Text triggers no measure or arrange pass on
                // this control or its parent.
                AffectsMeasure = false,
                AffectsArrange = false,
                AffectsParentMeasure = false,
                AffectsParentArrange = false
            });

        // Every font-related property, Foreground included, goes through OnFontPropertyChanged,
        // which rebuilds the caches and then repaints.
        ForegroundProperty = For<FastTextDisplay>.Register(x => x.Foreground,
            Brushes.Black,
            (s, _) => s.OnFontPropertyChanged());

        FontFamilyProperty = For<FastTextDisplay>.Register(x => x.FontFamily,
            SystemFonts.MessageFontFamily,
            (s, _) => s.OnFontPropertyChanged());

        FontSizeProperty = For<FastTextDisplay>.Register(x => x.FontSize,
            SystemFonts.MessageFontSize,
            (s, _) => s.OnFontPropertyChanged());

        FontStyleProperty = For<FastTextDisplay>.Register(x => x.FontStyle,
            SystemFonts.MessageFontStyle,
            (s, _) => s.OnFontPropertyChanged());

        FontWeightProperty = For<FastTextDisplay>.Register(x => x.FontWeight,
            SystemFonts.MessageFontWeight,
            (s, _) => s.OnFontPropertyChanged());

        FontStretchProperty = For<FastTextDisplay>.Register(x => x.FontStretch,
            FontStretches.Normal,
            (s, _) => s.OnFontPropertyChanged());

        // Makes the theme style keyed by this type apply to the control.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FastTextDisplay), new FrameworkPropertyMetadata(typeof(FastTextDisplay)));
    }

    /// <summary>
    /// Rebuilds the caches once the control is in the visual tree.
    /// </summary>
    public FastTextDisplay()
    {
        // Force the DPI recalculating when parent is visual (after rendering).
        // That is ugly workaround, but other ways to get parent dpi cause freezing main UI thread.
        Loaded += (_, _) => UpdateTypeface();
    }
    #endregion

    #region Events
    /// <summary>
    /// The caches must be rebuilt before the repaint so that OnRender uses the new font.
    /// </summary>
    private void OnFontPropertyChanged()
    {
        UpdateTypeface();
        InvalidateVisual();
    }

    private void UpdateTypeface()
    {
        var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
        typeface.TryGetGlyphTypeface(out _glyphTypeface);
        // New dictionaries replace the old ones, so no entries from a previous font remain.
        _glyphIndices = [];
        _advanceWidths = [];

        // Pre-calculate indices and widths for common characters
        var commonChars = "0123456789:/"; // Add all characters you need
        // AdvanceWidths are in em units. For example, 0.55 em at FontSize 12 gives 6.6
        // device-independent units.
        foreach (var c in commonChars)
        {
            _glyphIndices[c] = _glyphTypeface.CharacterToGlyphMap[c];
            _advanceWidths[c] = _glyphTypeface.AdvanceWidths[_glyphIndices[c]] * FontSize;
        }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        // A null or empty Text draws nothing, so CreateGlyphRun never receives an empty string.
        if (string.IsNullOrEmpty(Text))
        {
            return;
        }

        // The origin is the baseline, so placing it at y = FontSize puts the top of the text
        // roughly at the top of the control.
        var glyphRun = CreateGlyphRun(Text, new Point(0, FontSize));
        drawingContext.DrawGlyphRun(Foreground, glyphRun);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        //Recreate cache of glyphIndices if the style is changed
        UpdateTypeface();
    }

    /// <summary>
    /// The pooled arrays can be longer than requested, so the filled part is copied into arrays of
    /// exact length. GlyphRun takes its glyph count from these arrays.
    /// </summary>
    private GlyphRun CreateGlyphRun(string text, Point origin)
    {
        var glyphIndices = ArrayPool<ushort>.Shared.Rent(text.Length);
        var advanceWidthsArray = ArrayPool<double>.Shared.Rent(text.Length);

        try
        {
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                // An unknown character such as 'A' still takes one slot, drawn with the '0' glyph
                // and width.
                if (_glyphIndices.TryGetValue(c, out var glyphIndex))
                {
                    glyphIndices[i] = glyphIndex;
                    advanceWidthsArray[i] = _advanceWidths[c];
                }
                else
                {
                    // Fallback to '0' character if the character is not in the dictionary
                    glyphIndices[i] = _glyphIndices['0'];
                    advanceWidthsArray[i] = _advanceWidths['0'];
                }
            }

            var finalGlyphIndices = new ushort[text.Length];
            var finalAdvanceWidths = new double[text.Length];
            Array.Copy(glyphIndices, 0, finalGlyphIndices, 0, text.Length);
            Array.Copy(advanceWidthsArray, 0, finalAdvanceWidths, 0, text.Length);

            // Arguments after the typeface: bidi level 0, not sideways, and the current DPI scale,
            // so glyphs are placed for the monitor's pixel density.
            return new GlyphRun(
                _glyphTypeface,
                0,
                false,
                FontSize,
                (float)PixelsPerDip,
                finalGlyphIndices,
                origin,
                finalAdvanceWidths,
                null, null, null, null, null,
                XmlLanguage.GetLanguage("en-US")
            );
        }
        finally
        {
            // The arrays go back to the pool even if building the run throws. The run holds only
            // the copies, so returning them here does not affect it.
            ArrayPool<ushort>.Shared.Return(glyphIndices);
            ArrayPool<double>.Shared.Return(advanceWidthsArray);
        }
    }

    /// <summary>
    /// Reads the DPI scale of the monitor that currently hosts this visual.
    /// </summary>
    private double PixelsPerDip => VisualTreeHelper.GetDpi(this).PixelsPerDip;
    #endregion

    #region Properties
    public static readonly DependencyProperty TextProperty;

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
    #endregion
    #region Foreground

    public static readonly DependencyProperty ForegroundProperty;

    public Brush Foreground
    {
        get => (Brush)GetValue(ForegroundProperty);
        set => SetValue(ForegroundProperty, value);
    }

    #endregion
    #region FontFamily

    public static readonly DependencyProperty FontFamilyProperty;

    public FontFamily FontFamily
    {
        get => (FontFamily)GetValue(FontFamilyProperty);
        set => SetValue(FontFamilyProperty, value);
    }

    #endregion
    #region FontSize

    public static readonly DependencyProperty FontSizeProperty;

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    #endregion
    #region FontStyle

    public static readonly DependencyProperty FontStyleProperty;

    public FontStyle FontStyle
    {
        get => (FontStyle)GetValue(FontStyleProperty);
        set => SetValue(FontStyleProperty, value);
    }

    #endregion
    #region FontWeight

    public static readonly DependencyProperty FontWeightProperty;

    public FontWeight FontWeight
    {
        get => (FontWeight)GetValue(FontWeightProperty);
        set => SetValue(FontWeightProperty, value);
    }

    #endregion
    #region FontStretch

    public static readonly DependencyProperty FontStretchProperty;

    public FontStretch FontStretch
    {
        get => (FontStretch)GetValue(FontStretchProperty);
        set => SetValue(FontStretchProperty, value);
    }
    #endregion

    /// <summary>
    /// Supplies a FrameworkElementDisableAutomationPeer in place of the default peer.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new FrameworkElementDisableAutomationPeer(this);
    }
}
