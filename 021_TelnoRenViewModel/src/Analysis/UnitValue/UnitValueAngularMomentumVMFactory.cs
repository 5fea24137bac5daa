using System;
using System.Globalization;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.UnitValue;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.UnitValue
{
    /// <summary>
    /// Builds angular momentum entries for display, using the angular momentum format config given
    /// at construction (kg·m²/s for Metric, lb·ft²/s for English).
    /// </summary>
    public sealed class UnitValueAngularMomentumVMFactory
    {
        private readonly FormatConfigAngularMomentum _formatConfigAngularMomentum;

        public UnitValueAngularMomentumVMFactory(FormatConfigAngularMomentum formatConfigAngularMomentum)
        {
            _formatConfigAngularMomentum = formatConfigAngularMomentum ?? throw new ArgumentNullException(nameof(formatConfigAngularMomentum));
        }

        /// <summary>
        /// A missing value yields an empty entry that carries only the title. The text follows the
        /// current unit setting; the numeric value stays in kg·m²/s.
        /// </summary>
        public IUnitValueVM<AngularMomentumValue> GetAngularMomentumUnitValue(AngularMomentumValue? value, string title,
            bool isReady = true, CultureInfo? culture = null)
        {
            if (!value.HasValue) return new UnitValueEmptyVM<AngularMomentumValue>(title);

            culture ??= FormatConfigFactory.DefaultCulture;
            var formatConfig = new UnitValueFormatConfig<AngularMomentumValue>(
                _formatConfigAngularMomentum.GetUnitAbbreviation(),
                v => v.KilogramsMeterSquaredPerSecond,
                (d, _) => new AngularMomentumValue(d),
                (v, _) => v == null ? null : _formatConfigAngularMomentum.FormatDouble(v.Value.KilogramsMeterSquaredPerSecond),
                culture);

            return new UnitValueVM<AngularMomentumValue>(title, value, formatConfig, isReady);
        }
    }
}
