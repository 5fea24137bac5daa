namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// Displays a percentage value (0-100) as a 3D billboard that always faces the camera.
/// Renders text with configurable background, foreground colors, and font properties.
/// </summary>
public sealed class PercentageBillboardVisual3D : NumericBillboardVisual3D {
    /// <summary>
    /// Values outside 0..100 are coerced to the nearest bound before the change callback runs.
    /// </summary>
    public static readonly System.Windows.DependencyProperty ValueProperty = MelraLin.WpfFramework.Helpers.For<PercentageBillboardVisual3D>.Register(x => x.Value,
        defaultValue: 0,
#pragma warning disable CS0618
        callback: (s, _) => s.OnValueChanged(),
#pragma warning restore CS0618
        coerce: (s, value) => s.CoerceValue(value));

    private const int MinPercentage = 0;
    private const int MaxPercentage = 100;
    private bool _dotColorChanged;

    public int Value {
        get => (int) GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public static readonly System.Windows.DependencyProperty DotColorProperty = MelraLin.WpfFramework.Helpers.For<PercentageBillboardVisual3D>.Register((x => x.DotColor),
        defaultValue: null,
        (s, _) => s.OnStylePropertyChanged());

    public System.Windows.Media.Color? DotColor {
        get => (System.Windows.Media.Color?) GetValue(DotColorProperty);
        set => SetValue(DotColorProperty, value);
    }

    private void OnValueChanged() {
        UpdateVisual();
    }

    /// <summary>
    /// Unlike the base, this also marks the dot colour as changed so the next UpdateVisual cannot
    /// skip the render.
    /// </summary>
    protected override void OnStylePropertyChanged() {
        _dotColorChanged = true;
        ForceUpdate = true;
        MaterialCache.Clear();
        UpdateVisual();
    }

    private int CoerceValue(int value) {
        if (value < MinPercentage) {
            return MinPercentage;
        }
        if (value > MaxPercentage) {
            return MaxPercentage;
        }
        return value;
    }

    protected override int NumericValue => Value;

    protected override string ValueSuffix => "%";

    /// <summary>
    /// The cache is given the range 0..100, matching the coerced Value range.
    /// </summary>
    public PercentageBillboardVisual3D() : base(new BillboardVisualCache(MinPercentage, MaxPercentage)) {
        // The default value 0 equals LastValue 0, so ForceUpdate keeps this first render from
        // returning early.
        ForceUpdate = true;
        UpdateVisual();
    }

    public PercentageBillboardVisual3D(int initialValue) : base(new BillboardVisualCache(MinPercentage, MaxPercentage)) {
        // Setting Value triggers the change callback, which renders; an initial value of 0 equals
        // the default and raises no change, so the render is forced explicitly as well.
        ForceUpdate = true;
        Value = initialValue;
        UpdateVisual();
    }

    public void UpdateFromFraction(double fraction) {
        fraction = System.Math.Max(0.0, System.Math.Min(1.0, fraction));
        // The fraction is clamped to 0..1 first, so 0.456 becomes 46 and 1.3 becomes 100.
        Value = (int) System.Math.Round(fraction * 100.0);
    }

    protected override void UpdateVisual() {
        double value = NumericValue;
        string suffix = ValueSuffix;

        if (
            (int) System.Math.Round(value) == (int) System.Math.Round(LastValue) &&
            !ForceUpdate &&
            !_dotColorChanged) {
            return;
        }

        ForceUpdate = false;
        _dotColorChanged = false;
        LastValue = value;

        // When a dot color is present, the cache doesn't account for it so always use a fresh render.
        BillboardVisualCache.MaterialCacheEntry materialEntry;
        // Cache entries are keyed only by value, so a dotted label is rendered fresh each time
        // rather than read from the cache.
        if (DotColor != null) {
            materialEntry = CreateMaterialForValue(value, suffix, DotColor);
        } else {
            materialEntry = MaterialCache.GetOrAddMaterial(
                value,
                (numericValue) => CreateMaterialForValue(numericValue, suffix));
        }

        Material = materialEntry.Material;
        Width = materialEntry.Width;
        Height = materialEntry.Height;
    }

    /// <summary>
    /// Fills the cache with materials without a dot; these are used only while DotColor is null.
    /// </summary>
    public void PreGenerateCache() {
        MaterialCache.PreGenerateCache(
            ValueSuffix,
            (numericValue, suffix) => CreateMaterialForValue(numericValue, suffix));
    }
}
