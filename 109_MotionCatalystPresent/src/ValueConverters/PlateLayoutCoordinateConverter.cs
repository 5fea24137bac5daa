/*
 * Provides a one-way WPF multi-binding converter. It expects the entry view model in values[0] and
 * the full entry collection in values[1]. It returns that entry's top-left Point, width or height,
 * chosen by the converter parameter.
 */
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace MotionCatalyst.Present.ValueConverters
{
    public class PlateLayoutCoordinateConverter : IMultiValueConverter
    {
        public const string ParameterHeight = "height";
        public const string ParameterTopLeft = "top_left";
        public const string ParameterWidth = "width";

        /// <summary>
        /// Passed to the calculator's size-factor constructor. If left unset it is 0, which
        /// collapses both normalized extents to 0.
        /// </summary>
        public double SizeFactor { get; set; }


        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A values array shorter than two throws. Inputs of the wrong type yield 0.0 instead.
            if (!(values[0] is IPlateLayoutEntryVM view)) return 0.0;
            if (!(values[1] is IReadOnlyCollection<IPlateLayoutEntryVM> collection)) return 0.0;

            // The calculator is rebuilt on every conversion, so each call rescans the whole
            // collection for its bounding box.
            var calculator =
                new PlateLayoutCoordinateCalculator(collection.Select(v => v.Bounds), SizeFactor);

            // A non-string parameter fails this cast. A null or unknown string reaches the default
            // case.
            switch ((string)parameter)
            {
                case ParameterTopLeft:
                    return calculator.CalculateTopLeft(view.Bounds);
                case ParameterWidth:
                    return calculator.CalculateWidth(view.Bounds);
                case ParameterHeight:
                    return calculator.CalculateHeight(view.Bounds);
                default:
                    throw new ArgumentException("Invalid argument", nameof(parameter));
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
