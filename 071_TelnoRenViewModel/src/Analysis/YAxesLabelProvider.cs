/*
 * Y axis label provider that formats each tick value through the unit format configuration, with
 * or without the unit appended as chosen at construction.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using TelnoRen.Model.Interfaces;
using System;

namespace TelnoRen.ViewModel.Analysis
{
	sealed class YAxesLabelProvider : NumericLabelProvider
	{
		private readonly IUnitValueFormatConfig _config;
		private readonly bool _appendUnit;

		public YAxesLabelProvider(IUnitValueFormatConfig formatConfig, bool appendUnit = true)
		{
			_config = formatConfig;
			_appendUnit = appendUnit;
		}

		public override string FormatLabel(IComparable dataValue)
		{
			// The unboxing cast needs a boxed double; any other numeric type throws
			// InvalidCastException.
			var value = (double)dataValue;

			return _config.FormatValue(value, _appendUnit);
		}
	}
}
