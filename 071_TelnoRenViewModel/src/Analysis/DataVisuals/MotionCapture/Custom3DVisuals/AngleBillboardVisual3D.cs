/*
 * Shows an integer angle with a degree suffix as a billboard, taking its materials from a cache
 * limited to 0 through 359. Every assignment to Value is wrapped into that range, and each change
 * redraws the label.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Helpers;
using TelnoRen.ViewModel.Analysis.DataVisuals.Common;
using Math = System.Math;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

public sealed class AngleBillboardVisual3D : NumericBillboardVisual3D
{
    public static readonly DependencyProperty ValueProperty = For<AngleBillboardVisual3D>.Register<int>(
        property: x => x.Value,
        defaultValue: 0,
        callback: (s, _) => s.OnValueChanged(),
        coerce: (s, value) => s.CoerceValue(value)
    );

    private const int MinAngle = 0;
    private const int MaxAngle = 359;

    public int Value
    {
        get => (int)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    protected override int NumericValue => Value;
    protected override string ValueSuffix => "°";

    public AngleBillboardVisual3D() : base(new BillboardVisualCache(MinAngle, MaxAngle))
    {
        Background = LabelStyling.TransparentBlackBackground;
        BackgroundCornerRadius = 5;
        Padding = 5;
        UpdateVisual();
    }

    /// <summary>
    /// Redraws only through the Value change callback; an initial value that wraps to 0 matches the
    /// default and raises no change.
    /// </summary>
    public AngleBillboardVisual3D(int initialValue) : base(new BillboardVisualCache(MinAngle, MaxAngle))
    {
        Background = LabelStyling.TransparentBlackBackground;
        BackgroundCornerRadius = 5;
        Padding = 5;
        Value = initialValue;
    }

    private void OnValueChanged()
    {
        UpdateVisual();
    }

    /// <summary>
    /// Adding 360 before the second modulo wraps negative values: -30 becomes 330, 725 becomes 5,
    /// and 360 becomes 0.
    /// </summary>
    private int CoerceValue(int value)
    {
        // Ensure value is between MinAngle and MaxAngle using modulo
        return ((value % (MaxAngle + 1)) + (MaxAngle + 1)) % (MaxAngle + 1);
    }

    // Convert from radians to degrees and update the value
    public void UpdateFromRadians(double radians)
    {
        // Rounds to whole degrees, so π/2 gives 90 and 2π gives 360, which coercion turns into 0.
        double degrees = radians * (180.0 / Math.PI);
        Value = (int)Math.Round(degrees);
    }

    // Method to pre-generate cache entries for all possible values
    public void PreGenerateCache()
    {
        // Replaces the cache contents with one entry for each value from 0 to 359, each built with
        // the "°" suffix.
        MaterialCache.PreGenerateCache(ValueSuffix, CreateMaterialForValue);
    }
}
