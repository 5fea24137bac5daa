// Stand-in for SciChart: the label provider of numeric axes; it formats each tick value as a number.
using System;
using System.Globalization;

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    public class NumericLabelProvider : ILabelProvider
    {
        /// <summary>The label of a tick value: the number in the current culture.</summary>
        public virtual string FormatLabel(IComparable dataValue)
        {
            return dataValue == null ? string.Empty : Convert.ToDouble(dataValue, CultureInfo.CurrentCulture).ToString(CultureInfo.CurrentCulture);
        }
    }
}
