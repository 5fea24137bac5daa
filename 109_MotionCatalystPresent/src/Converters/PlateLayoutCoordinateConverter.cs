/*
 * Multi-binding converter that positions one layout entry relative to all entries. values[0] is
 * the entry and values[1] is the collection of every entry. The string parameter chooses whether
 * it returns the top-left Point, the width or the height.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using TelnoRen.ViewModel.Interfaces;

namespace MotionCatalyst.Present.Converters;

public sealed class PlateLayoutCoordinateConverter : IMultiValueConverter
{
	public const string ParameterHeight = "height";

	public const string ParameterTopLeft = "top_left";

	public const string ParameterWidth = "width";

	/// <summary>
	/// Passed to the calculator as the size that the longer side of the layout spans.
	/// </summary>
	public double SizeFactor { get; set; }

	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	{
		// Returns 0d when either binding value is not of the expected type, for example before the
		// bindings resolve.
		if (values[0] is not IPlateLayoutEntryVM plateLocator)
		{
			return 0d;
		}

		if (values[1] is not IReadOnlyCollection<IPlateLayoutEntryVM> plateLocators)
		{
			return 0d;
		}

		// Builds a new calculator over every entry's bounds on each call, so all entries share one
		// scale.
		var calculator = new PlateLayoutCoordinateCalculator(plateLocators.Select(v => v.Bounds), SizeFactor);

		// A null parameter matches no case and throws ArgumentException, and a parameter that is
		// not a string throws InvalidCastException.
		return (string)parameter switch
		{
			ParameterTopLeft => calculator.CalculateTopLeft(plateLocator.Bounds),
			ParameterWidth => calculator.CalculateWidth(plateLocator.Bounds),
			ParameterHeight => calculator.CalculateHeight(plateLocator.Bounds),
			_ => throw new ArgumentException("Invalid argument", nameof(parameter)),
		};
	}

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
	{
		throw new NotSupportedException();
	}
}
