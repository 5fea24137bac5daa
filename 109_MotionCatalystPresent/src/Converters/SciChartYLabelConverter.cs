/*
 * Builds the Y label text for a chart point. The percentage label always comes first, and the
 * absolute label is added when it is configured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using MotionCatalyst.SciChart.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;

namespace MotionCatalyst.Present.Converters;

public sealed class SciChartYLabelConverter : IMultiValueConverter
{
	public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
	{
		// Only the first binding value is read.
		var si = values.FirstOrDefault() as XySeriesInfo;
		if (si == null)
		{
			return "";
		}

		double val = (double)si.YValue;
		// A series that is not a CustomXyDataSeries<TimeSpan, double> returns the raw double, not
		// a string.
		if (si.RenderableSeries?.DataSeries is not CustomXyDataSeries<TimeSpan, double> series)
		{
			return val;
		}

		var parts = new List<string>();
		var percentLabel = series.GraphParams.Percentage.ValueFormatter.FormatValue(val, true);
		parts.Add(percentLabel);

		// The absolute label is added only when both the values and the formatter exist. The parts
		// are joined with " / ", so labels A and B give "A / B".
		if (series.GraphParams.Absolute?.Values != null && series.GraphParams.Absolute.ValueFormatter != null)
		{
			// An index at or past Count formats 0 instead of reading out of range.
			var absVal = series.GraphParams.Absolute.Values.Count > si.DataSeriesIndex
				? series.GraphParams.Absolute.Values[si.DataSeriesIndex].Data
				: 0;
			var absLabel = series.GraphParams.Absolute.ValueFormatter.FormatValue(absVal, true);
			parts.Add(absLabel);
		}

		return string.Join(" / ", parts);
	}

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}
