/*
 * Lets type descriptors treat a ZalreTro.Range as an expandable object and show it as text made of
 * its two thresholds.
 */
using ZalreTro;
using System;
using System.ComponentModel;

internal sealed class RangeTypeConverter : ExpandableObjectConverter
{
    public RangeTypeConverter()
    {
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        if (destinationType == typeof(ZalreTro.Range))
        {
            return true;
        }
        return base.CanConvertTo(context, destinationType);
    }

    /// <summary>
    /// Range becomes the lower threshold, then a looked-up separator string, then the upper
    /// threshold.
    /// </summary>
    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
        if (destinationType == typeof(string) && value is ZalreTro.Range)
        {
            ZalreTro.Range range;

            range = (ZalreTro.Range)value;
            return range.Threshold + ResourceStrings.LookupString(1965459504) + range.UpperThreshold;
        }
        // Other values or destination types fall back to the ExpandableObjectConverter behaviour.
        return base.ConvertTo(context, culture, value, destinationType);
    }
}
