using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MelraLin.WPF.Helpers;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals
{
    /// <summary>
    /// 3D billboard visual that displays a percentage value (0–100).
    /// Extends <see cref="NumericBillboardVisual3D"/> with percentage-specific logic and optional dot rendering.
    /// </summary>
    public sealed class PercentageBillboardVisual3D : NumericBillboardVisual3D
    {
        private const int MinPercentage = 0;
        private const int MaxPercentage = 100;
        /// <summary>
        /// This is set on every style change, not only DotColor changes. It forces one re-render
        /// just as ForceUpdate does.
        /// </summary>
        private bool _dotColorChanged;

        public static readonly DependencyProperty ValueProperty =
           For<PercentageBillboardVisual3D>.Register(
               x => x.Value,
               0,
               (s, _) => s.OnValueChanged(),
               (s, value) => s.CoerceValue(value));

        /// <summary>
        /// The integer percentage value (0–100).
        /// </summary>
        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public static readonly DependencyProperty DotColorProperty =
            For<PercentageBillboardVisual3D>.Register(
                x => x.DotColor,
                null,
                (s, _) => s.OnStylePropertyChanged());

        public Color? DotColor
        {
            get => (Color?)GetValue(DotColorProperty);
            set => SetValue(DotColorProperty, value);
        }

        private void OnValueChanged()
        {
            UpdateVisual();
        }

        protected override void OnStylePropertyChanged()
        {
            // This runs instead of the base version, so the base cache-clearing path is not used
            // here. It does the same steps plus the dot flag.
            _dotColorChanged = true; // Mark as true when any style property changes
            ForceUpdate = true;
            MaterialCache.Clear();
            UpdateVisual();
        }

        private int CoerceValue(int value)
        {
            if (value < MinPercentage) return MinPercentage;
            if (value > MaxPercentage) return MaxPercentage;
            return value;
        }

        protected override int NumericValue => Value;

        protected override string ValueSuffix => "%";

        public PercentageBillboardVisual3D()
            : base(new BillboardVisualCache(MinPercentage, MaxPercentage))
        {
            // Forces the initial render. The default value 0 equals LastValue 0, so ForceUpdate
            // is set to keep this call from returning early.
            ForceUpdate = true;
            UpdateVisual();
        }

        public PercentageBillboardVisual3D(int initialValue)
            : base(new BillboardVisualCache(MinPercentage, MaxPercentage))
        {
            // Setting 0 here does not change the property and fires no callback, so the render is
            // forced explicitly as well.
            ForceUpdate = true;
            Value = initialValue;
            UpdateVisual();
        }

        /// <summary>
        /// Convenience: assign a fraction (0–1) which will be rounded to an integer percentage.
        /// </summary>
        public void UpdateFromFraction(double fraction)
        {
            fraction = Math.Max(0.0, Math.Min(1.0, fraction));
            // Example: 0.456 gives 45.6, which rounds to 46. Inputs outside 0 to 1 are clamped
            // first.
            Value = (int)Math.Round(fraction * 100.0);
        }

        protected override void UpdateVisual()
        {
            double rounded = NumericValue;
            var suffix = ValueSuffix;

            var roundedCurrent = (int)Math.Round(rounded);
            var roundedLast = (int)Math.Round(LastValue);

            if (roundedCurrent == roundedLast && !ForceUpdate && !_dotColorChanged)
                return;

            ForceUpdate = false;
            _dotColorChanged = false;
            LastValue = rounded;

            BillboardVisualCache.MaterialCacheEntry entry;
            // Dotted labels are rendered fresh every time and are never cached, because the cache
            // key does not include the dot colour.
            if (DotColor.HasValue)
            {
                entry = CreateMaterialForValue(rounded, suffix, DotColor);
            }
            else
            {
                entry = MaterialCache.GetOrAddMaterial(rounded, (n) =>
                    CreateMaterialForValue(n, suffix, null));
            }
            
            Material = entry.Material;
            Width = entry.Width;
            Height = entry.Height;
        }

        /// <summary>
        /// Rebuild cache for all percentages (e.g. after changing style)
        /// </summary>
        public void PreGenerateCache()
        {
            // The cache is filled without a dot. Dotted labels still render on demand.
            MaterialCache.PreGenerateCache(ValueSuffix, (val, suffix) => CreateMaterialForValue(val, suffix));
        }
    }
}
