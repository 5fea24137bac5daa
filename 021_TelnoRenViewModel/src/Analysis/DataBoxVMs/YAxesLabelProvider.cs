/*
 * A numeric label provider that formats Y-axis tick values through a unit value format config,
 * optionally appending the unit, so axis labels match the app's unit formatting.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using TelnoRen.Model.Interfaces;
using System;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs;

internal sealed class YAxesLabelProvider : NumericLabelProvider
{
    private readonly IUnitValueFormatConfig _config;
    private readonly bool _appendUnit;

    public YAxesLabelProvider(IUnitValueFormatConfig formatConfig, bool appendUnit = true) {
        _config = formatConfig;
        _appendUnit = appendUnit;
    }

    public override string FormatLabel(IComparable dataValue) {
        // Unboxing to double throws InvalidCastException if the axis passes any other boxed type,
        // such as an int.
        var v = (double)dataValue;
        return _config.FormatValue(v, _appendUnit);
    }
}
