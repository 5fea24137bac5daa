using System;
using System.Windows;
using System.Windows.Data;

namespace MelraLin.WpfFramework.Converters
{
    /// <summary>
    /// Converts a <see cref="Thickness"/> value to its individual width components.
    /// </summary>
    [ValueConversion(typeof(Thickness), typeof(double))]
    public sealed class ThicknessToDoubleConverter : IValueConverter
    {
        /// <summary>
        /// Parameter selects one side by name ("Left", "Top", "Right", "Bottom"); any other value,
        /// including null, yields the average, e.g. Thickness(2,4,6,8) gives 5.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Thickness t;
            // Non-Thickness input returns UnsetValue so the binding falls back to its default
            // instead of failing.
            if (value is Thickness tp)
                t = tp;
            else
                return DependencyProperty.UnsetValue;

            return (parameter as string) switch
            {
                // Horizontal direction
                "Left" => t.Left,
                // Vertical direction
                "Top" => t.Top,
                // Horizontal direction
                "Right" => t.Right,
                // Vertical direction
                "Bottom" => t.Bottom,
                // Average of all 4 sides
                _ => (t.Left + t.Top + t.Bottom + t.Right) / 4,
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double widthValue;
            if (value is double d)
                widthValue = d;
            else
                return DependencyProperty.UnsetValue;

            // Parameter is a list separated by a comma and a space, e.g. "Left, Right";
            // "Left,Right" stays one entry, matches no side and falls back to a uniform thickness.
            string[] names = (parameter as string)?.Split(", ", StringSplitOptions.RemoveEmptyEntries);
            switch (names)
            {
                case null or { Length: 0 }:
                    // Apply equally to all directions
                    break;

                default:
                    // Apply only to the listed directions
                    Thickness result = new Thickness(0);

                    // Flag indicating whether any direction was applied
                    bool any = false;
                    foreach (var name in names)
                    {
                        // Unknown names are ignored, and sides not listed stay 0 rather than
                        // keeping the source's earlier values.
                        switch (name)
                        {
                            // Horizontal direction (left)
                            case "Left":
                                result.Left = widthValue;
                                any = true;
                                break;

                            // Vertical direction (top)
                            case "Top":
                                result.Top = widthValue;
                                any = true;
                                break;

                            // Horizontal direction (right)
                            case "Right":
                                result.Right = widthValue;
                                any = true;
                                break;

                            // Vertical direction (bottom)
                            case "Bottom":
                                result.Bottom = widthValue;
                                any = true;
                                break;
                        }
                    }

                    // If no listed name matched, fall through to the uniform thickness so the
                    // result is never all zero by accident.
                    if (any)
                        return result;
                    break;
            }

            // Return Thickness applied equally to all directions
            return new Thickness(widthValue);
        }
    }
}
