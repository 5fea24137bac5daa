/*
 * Holds shared label styling: a white text brush, a frozen black background brush at 204 of 255
 * alpha (80% opaque), and fixed corner, padding, font-scale, dot-radius and dot-spacing values.
 */
using System.Windows.Media;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.Common;

public static class LabelStyling
{
	public static readonly SolidColorBrush TransparentBlackBackground;
	public static readonly SolidColorBrush WhiteForeground;
	public const double CornerRadius = 5;
	public const double Padding = 5;
	public const double FontScaleFactor = 0.75;
	public const double DotRadiusPercentage = 0.20;
	public const double DotSpacingPercentage = 0.20;

	static LabelStyling() {
		TransparentBlackBackground = new SolidColorBrush(Color.FromArgb(204, 0, 0, 0));
		WhiteForeground = Brushes.White;

		if (TransparentBlackBackground.CanFreeze) {
			TransparentBlackBackground.Freeze();
		}
	}
}
