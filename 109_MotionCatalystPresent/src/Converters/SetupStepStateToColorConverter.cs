/*
 * Picks one of three brushes for a SetupStepState. Any value that is not a recognized state gets
 * PendingBrush.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace MotionCatalyst.Present.Converters;

public sealed class SetupStepStateToColorConverter : IValueConverter
{
	/// <summary>
	/// All three brushes are null until assigned, and a null brush is returned as is.
	/// </summary>
	public Brush PendingBrush { get; set; }
	public Brush ActiveBrush { get; set; }
	public Brush CompleteBrush { get; set; }

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// A null value or one that is not a SetupStepState falls back to PendingBrush.
		if (value is not SetupStepState state)
		{
			return PendingBrush;
		}

		return state switch
		{
			SetupStepState.Pending => PendingBrush,
			SetupStepState.Active => ActiveBrush,
			SetupStepState.Complete => CompleteBrush,
			_ => PendingBrush
		};
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}
