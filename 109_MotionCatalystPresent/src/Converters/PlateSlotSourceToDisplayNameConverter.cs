/*
 * Turns a PlateSlotSource value into a localized display name by looking up a fixed resource key
 * through Service.GetString.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TelnoRen.Model.Interfaces.Station;
using static TelnoRen.Model.Interfaces.Platform.Loc;

namespace MotionCatalyst.Present.Converters;

public sealed class PlateSlotSourceToDisplayNameConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// A null value or any value that is not a PlateSlotSource gives an empty string, not a
		// lookup.
		if (value is not PlateSlotSource source)
		{
			return string.Empty;
		}

		// An enum value not listed here falls back to the Manual key.
		string key = source switch
		{
			PlateSlotSource.Manual => "SlotSource.Manual",
			PlateSlotSource.StepOnPlate => "SlotSource.StepOnPlate",
			PlateSlotSource.AutoDetect => "SlotSource.AutoDetect",
			PlateSlotSource.Migrated => "SlotSource.Migrated",
			_ => "SlotSource.Manual"
		};

		return Service.GetString(key);
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new System.NotImplementedException();
	}
}
