/*
 * Immutable set of four UnitsNet Length margins, one per side. It can be built from one uniform
 * value, from four lengths, or from four numbers in meters, centimeters or millimeters. The
 * centimeter and millimeter factories scale their numbers to meters and then go through
 * FromMeters.
 */
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Types;

public readonly struct SIMargins
{
	public readonly Length Top;
	public readonly Length Bottom;
	public readonly Length Left;
	public readonly Length Right;

	public SIMargins(Length margin)
	{
		Left = Top = Right = Bottom = margin;
	}

	public SIMargins(Length left, Length top, Length right, Length bottom)
	{
		Left = left;
		Top = top;
		Right = right;
		Bottom = bottom;
	}

	/// <summary>
	/// Takes Left, Top and Bottom from the first argument and only Right from the second.
	/// </summary>
	public static SIMargins Combine(SIMargins left, SIMargins right)
	{
		return new SIMargins(left.Left, left.Top, right.Right, left.Bottom);
	}

	public static SIMargins FromMeters(
		double left,
		double top,
		double right,
		double bottom) =>
		new(
			Length.FromMeters(left),
			Length.FromMeters(top),
			Length.FromMeters(right),
			Length.FromMeters(bottom));

	/// <summary>
	/// Example: FromCentimeters(5, 0, 0, 0) passes 0.05 as the left value to FromMeters;
	/// FromMillimeters divides by 1000 the same way.
	/// </summary>
	public static SIMargins FromCentimeters(
		double left,
		double top,
		double right,
		double bottom) =>
		FromMeters(
			left / 100,
			top / 100,
			right / 100,
			bottom / 100);

	public static SIMargins FromMillimeters(
		double left,
		double top,
		double right,
		double bottom) =>
		FromMeters(
			left / 1000,
			top / 1000,
			right / 1000,
			bottom / 1000);
}
