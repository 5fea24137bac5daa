/*
 * Maps a SetupStepState to a one-character status glyph. A null value, a value that is not a
 * state, or an unlisted state gives the Pending glyph.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace MotionCatalyst.Present.Converters;

public sealed class SetupStepStateToIconConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (value is not SetupStepState state)
		{
			return "○";
		}

		return state switch
		{
			SetupStepState.Pending => "○",
			SetupStepState.Active => "▶",
			SetupStepState.Complete => "✓",
			_ => "○"
		};
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}
