/*
 * Draws one line of text as a single GlyphRun. Each char is mapped to a glyph and scaled to an
 * advance width in pooled scratch arrays, then copied into exact-length arrays, and the run is
 * drawn at the origin shifted down by the baseline. DrawTextInBounds does the same and also clamps
 * the origin so the whole run fits inside a rectangle.
 */
using System;
using System.Buffers;
using System.Windows;
using System.Windows.Media;
using MelraLin.Utils.Extensions;

namespace MelraLin.WpfFramework.Helpers;

/// <summary>
/// GlyphRun-based text drawer that rents its scratch buffers from the shared array pool.
/// </summary>
public sealed class GlyphRunTextDrawer
{
    #region Private Fields

    /// <summary>
    /// Distance from the top of the line to the baseline in device-independent units, rounded once
    /// in the constructor.
    /// </summary>
    private readonly double _baseline;
    private readonly double _fontSize;
    /// <summary>
    /// Passed to GlyphRun as pixelsPerDip.
    /// </summary>
    private readonly float _dpi;
    private readonly GlyphTypeface _typeface;
    #endregion

    #region Constructor

    public GlyphRunTextDrawer(GlyphTypeface typeface, double fontSize, float dpi)
    {
        _typeface = typeface;
        _fontSize = fontSize;
        _dpi = dpi;
        // Example: a typeface baseline of 0.9 at font size 12 gives 10.8, stored as 11.
        _baseline = Math.Round(typeface.Baseline * fontSize);
    }

    #endregion

    #region Drawing Methods
    public void DrawText(string text, Point origin, Brush brush, DrawingContext dc)
    {
        // An empty string draws nothing; a null string throws when Length is read.
        if (text.Length <= 0) return;

        var characterToGlyphMap = _typeface.CharacterToGlyphMap;
        var advanceWidths = _typeface.AdvanceWidths;

        // Rent can return arrays longer than requested, so only the first text.Length entries are
        // meaningful.
        var glyphIndicesBuffer = ArrayPool<ushort>.Shared.Rent(text.Length);
        var advanceWidthsBuffer = ArrayPool<double>.Shared.Rent(text.Length);

        try
        {
            // Convert text to glyph indices
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Each char maps on its own, so surrogate pairs become two lookups; an unmapped
                // char falls back to glyph 0, the font's missing-glyph shape.
                characterToGlyphMap.TryGetValue(c, out ushort glyphIndex);
                // AdvanceWidths are em-relative, so a width of 0.5 at size 12 gives 6.
                double advanceWidth = advanceWidths[glyphIndex] * _fontSize;

                glyphIndicesBuffer[i] = glyphIndex;
                advanceWidthsBuffer[i] = advanceWidth;
            }

            // Create arrays for GlyphRun
            var glyphIndices = new ushort[text.Length];
            var actualAdvanceWidths = new double[text.Length];

            // Exact-length copies keep both lists at the same count as the text, because the
            // rented buffers may be longer and are returned in finally.
            Array.Copy(glyphIndicesBuffer, 0, glyphIndices, 0, text.Length);
            Array.Copy(advanceWidthsBuffer, 0, actualAdvanceWidths, 0, text.Length);

            // GlyphRun positions text by its baseline, so the top-left origin is moved down by the
            // baseline offset.
            var baselineOrigin = new Point(origin.X, origin.Y + _baseline);

            var glyphRun = new GlyphRun(
                glyphTypeface: _typeface,
                bidiLevel: 0,
                isSideways: false,
                renderingEmSize: _fontSize,
                pixelsPerDip: _dpi,
                glyphIndices: glyphIndices,
                baselineOrigin: baselineOrigin,
                advanceWidths: actualAdvanceWidths,
                glyphOffsets: null,
                characters: null,
                deviceFontName: null,
                clusterMap: null,
                caretStops: null,
                language: null);

            dc.DrawGlyphRun(brush, glyphRun);
        }
        finally
        {
            // Return arrays to pool (performance critical!)
            ArrayPool<ushort>.Shared.Return(glyphIndicesBuffer);
            // Runs even when building or drawing the run throws, so the pool always gets its
            // buffers back.
            ArrayPool<double>.Shared.Return(advanceWidthsBuffer);
        }
    }

    public void DrawTextInBounds(string text, Point origin, Rect bounds, Brush brush, DrawingContext dc)
    {
        if (text.Length <= 0) return;

        var characterToGlyphMap = _typeface.CharacterToGlyphMap;
        var advanceWidths = _typeface.AdvanceWidths;

        var glyphIndicesBuffer = ArrayPool<ushort>.Shared.Rent(text.Length);
        var advanceWidthsBuffer = ArrayPool<double>.Shared.Rent(text.Length);

        try
        {
            double totalWidth = 0;

            // Convert text to glyph indices
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                characterToGlyphMap.TryGetValue(c, out ushort glyphIndex);
                double advanceWidth = advanceWidths[glyphIndex] * _fontSize;

                glyphIndicesBuffer[i] = glyphIndex;
                advanceWidthsBuffer[i] = advanceWidth;
                // The summed advances give the full run width used to keep the text inside the
                // bounds.
                totalWidth += advanceWidth;
            }

            // Example: with bounds.Right 200, a total width of 60 and origin.X 180, x becomes 140,
            // so the run ends at the right edge.
            double x = origin.X.Clamp(0, bounds.Right - totalWidth);
            // The font size stands in for the line height. With bounds.Bottom 100, size 12 and
            // origin.Y 95, y becomes 88.
            double y = origin.Y.Clamp(0, bounds.Bottom - _fontSize);
            origin = new Point(x, y);

            // Create arrays for GlyphRun
            var glyphIndices = new ushort[text.Length];
            var actualAdvanceWidths = new double[text.Length];

            Array.Copy(glyphIndicesBuffer, 0, glyphIndices, 0, text.Length);
            Array.Copy(advanceWidthsBuffer, 0, actualAdvanceWidths, 0, text.Length);

            var baselineOrigin = new Point(origin.X, origin.Y + _baseline);

            var glyphRun = new GlyphRun(
                glyphTypeface: _typeface,
                bidiLevel: 0,
                isSideways: false,
                renderingEmSize: _fontSize,
                pixelsPerDip: _dpi,
                glyphIndices: glyphIndices,
                baselineOrigin: baselineOrigin,
                advanceWidths: actualAdvanceWidths,
                glyphOffsets: null,
                characters: null,
                deviceFontName: null,
                clusterMap: null,
                caretStops: null,
                language: null);

            dc.DrawGlyphRun(brush, glyphRun);
        }
        finally
        {
            // Return arrays to pool (performance critical!)
            ArrayPool<ushort>.Shared.Return(glyphIndicesBuffer);
            ArrayPool<double>.Shared.Return(advanceWidthsBuffer);
        }
    }

    #endregion
}
