/*
 * Turns launch monitor readings into display text for multi-bindings. Each converter takes a
 * double reading in entry 0 and a UnitSystem in entry 1, and returns a string such as "144 km/h",
 * "219 yds", "12.4 °" or "1.48". The static constructor builds one instance of each private
 * converter class and exposes it through a static property, so every binding that names a property
 * shares that instance. The converters keep no fields, so sharing carries no state from one
 * binding to another. Type errors in the inputs are thrown to the caller, while an unknown unit
 * system gives blank text, and ConvertBack returns null.
 */
using System;
using System.Windows.Data;

using TelnoRen.Model.Common;

namespace TelnoRen.Present.GUI.Resources.ValueConverters
{
  /// <summary>
  /// This class defines Value Converters providing formatting for launch monitor values.
  /// These classes are defined inside main converter class that contains static references
    /// to all converters.
  /// </summary>
    public static class LMValueConverter
    {
        #region STATIC MEMBERS
        /// <summary>
        /// Runs once, before the first read of any of the four properties below. The setters are
        /// private, so these assignments are the only ones and each property returns the same
        /// instance on every read.
        /// </summary>
        static LMValueConverter()
        {
            SmashFactor = new SmashFactorConverter();
            Speed = new SpeedConverter();
            Distance = new DistanceConverter();
            Angle = new AngleConverter();
        }

        /// <summary>
        /// Smash factor multivalue value converter.
        /// </summary>
        public static IMultiValueConverter SmashFactor
        {
            get;
            private set;
        }

        /// <summary>
        /// Speed multivalue value converter.
        /// </summary>
        public static IMultiValueConverter Speed
        {
            get;
            private set;
        }

        /// <summary>
        /// Distance multivalue value converter.
        /// </summary>
        public static IMultiValueConverter Distance
        {
            get;
            private set;
        }

        /// <summary>
        /// Angle multivalue value converter.
        /// </summary>
        public static IMultiValueConverter Angle
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Shows an angle to one decimal place with a degree sign. Imperial and Metric give the
        /// same text, because degrees need no unit conversion.
        /// </summary>
        private class AngleConverter : IMultiValueConverter
        {
            public object Convert(
                object[] theValues,
                Type theTargetType,
                object theParameter,
                System.Globalization.CultureInfo theCulture)
            {
                // A null array or a null first entry gives blank text. An array with fewer than two
                // entries throws IndexOutOfRangeException below.
                if (theValues == null || theValues[0] == null)
                {
                    return String.Empty;
                }

                // A first entry of any other type fails this type test.
                if (!(theValues[0] is Double))
                {
                    // This is raised outside the try block, so it reaches the binding instead of
                    // becoming blank text. A boxed int or float fails here too, because `is
                    // Double` needs an exact double.
                    throw new Exception("Source value was expected to be double, but was " +
                                        theValues[0].GetType());
                }

                // A null second entry also fails this test, since `is` is false for null, so an
                // unset unit system throws rather than giving blank text.
                if (!(theValues[1] is UnitSystem))
                {
                    throw new ArgumentException("Must be of type UnitSystem", "parameter");
                }

                // Neither cast can fail after the two type tests above.
                var numericValue = (Double)theValues[0];
                var unitSystem = (UnitSystem)theValues[1];

                try
                {
                    // Any value outside the two named members, for example an integer cast to
                    // UnitSystem, reaches the default branch.
                    switch (unitSystem)
                    {
                        case UnitSystem.Imperial:
                        case UnitSystem.Metric:
                            // Math.Round(x, 1) uses the default midpoint rounding (to even). The
                            // number is formatted with the thread's current culture rather than
                            // theCulture, so 12.36 gives "12.4 °" or "12,4 °".
                            return string.Format("{0} °", Math.Round(numericValue,1));

                        default:
                            // This is caught just below, so an unknown unit system shows blank
                            // text instead of failing the binding.
                            throw new NotImplementedException("Unknown unit system.");
                    }
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }

            /// <summary>
            /// Conversion is one-way: this returns null whatever value and target types it is
            /// given.
            /// </summary>
            public object[] ConvertBack(
                object theValue, 
                Type[] theTargetType, 
                object theParameter, 
                System.Globalization.CultureInfo theCulture)
            {
                return null;
            }
        }

        /// <summary>
        /// Shows a distance rounded to a whole number, in metres or in yards. It uses the same
        /// input rules as AngleConverter: a non-double first entry or a non-UnitSystem second entry
        /// throws to the caller.
        /// </summary>
        private class DistanceConverter : IMultiValueConverter
        {
            public object Convert(
                object[] theValues, 
                Type theTargetType, 
                object theParameter, 
                System.Globalization.CultureInfo theCulture)
            {
                // A null array or a null first entry gives blank text.
                if (theValues == null || theValues[0] == null)
                {
                    return String.Empty;
                }

                if (!(theValues[0] is Double))
                {
                    throw new Exception("Source value was expected to be double, but was " +
                                        theValues[0].GetType());
                }

                if (!(theValues[1] is UnitSystem))
                {
                    throw new ArgumentException("Must be of type UnitSystem", "parameter");
                }

                var numericValue = (Double)theValues[0];
                var unitSystem = (UnitSystem)theValues[1];

                try
                {
                    switch (unitSystem)
                    {
                        case UnitSystem.Metric:
                            // The reading is taken as metres and rounded with halves going to
                            // even, so 150.5 gives "150 m" and 151.5 gives "152 m".
                            return String.Format("{0} m", Math.Round(numericValue));

                        case UnitSystem.Imperial:
                            // 1.0936133 is the number of yards in one metre, and rounding happens
                            // after converting. For example, 200 × 1.0936133 = 218.72, which shows
                            // as "219 yds".
                            return String.Format("{0} yds", Math.Round(numericValue * 1.0936133));

                        default:
                            throw new NotImplementedException("Unknown unit system.");
                    }
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }

            public object[] ConvertBack(
                object theValue, 
                Type[] theTargetType, 
                object theParameter, 
                System.Globalization.CultureInfo theCulture)
            {
                // One-way like the others: returns null.
                return null;
            }
        }

        /// <summary>
        /// Shows the reading to two decimal places with no unit. The unit system only decides
        /// between this text and blank output.
        /// </summary>
        private class SmashFactorConverter : IMultiValueConverter
        {
            public object Convert(
                object[] theValues,
                Type theTargetType,
                object theParameter,
                System.Globalization.CultureInfo theCulture)
            {
                // A null first entry gives blank text before any type test is made.
                if (theValues[0] == null)
                {
                    return String.Empty;
                }

                if (!(theValues[0] is Double))
                {
                    throw new Exception("Source value was expected to be double, but was " +
                                        theValues[0].GetType());
                }
                if (!(theValues[1] is UnitSystem))
                {
                    throw new ArgumentException("Must be of type UnitSystem", "values");
                }

                var numericValue = (Double)theValues[0];
                var unitSystem = (UnitSystem)theValues[1];

                try
                {
                    switch (unitSystem)
                    {
                        case UnitSystem.Imperial:
                        case UnitSystem.Metric:
                            // ToString() formats with the thread's current culture, so 1.4837
                            // shows as "1.48" or, under a comma-decimal culture, "1,48".
                            return Math.Round(numericValue, 2).ToString();

                        default:
                            throw new NotImplementedException("Unknown unit system.");
                    }
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }

            public object[] ConvertBack(
                object value, 
                Type[] targetTypes, 
                object parameter, 
                System.Globalization.CultureInfo culture)
            {
                return null;
            }
        }

        /// <summary>
        /// Shows a whole-number speed. The factors 3.6 and 2.2371 match a reading in metres per
        /// second.
        /// </summary>
        private class SpeedConverter : IMultiValueConverter
        {
            public object Convert(
                object[] theValues,
                Type theTargetTypes,
                object theParameter,
                System.Globalization.CultureInfo theCulture)
            {
                if (theValues[0] == null)
                {
                    return String.Empty;
                }

                if (!(theValues[0] is Double))
                {
                    throw new Exception("Source value was expected to be double, but was " +
                                        theValues[0].GetType());
                }

                if (!(theValues[1] is UnitSystem))
                {
                    throw new ArgumentException("Must be of type UnitSystem", "parameter");
                }

                var numericValue = (Double)theValues[0];
                var unitSystem = (UnitSystem)theValues[1];

                try
                {
                    switch (unitSystem)
                    {
                        case UnitSystem.Metric:
                            // 1 m/s is 3.6 km/h, so 40 m/s gives 144, shown as "144 km/h".
                            return String.Format("{0} km/h", Math.Round(numericValue * 3.6));

                        case UnitSystem.Imperial:
                            // 2.2371 is mph per m/s, so 40 × 2.2371 = 89.484 rounds to "89 mph".
                            return String.Format("{0} mph", Math.Round(numericValue * 2.2371));

                        default:
                            throw new NotImplementedException("Unknown unit system.");
                    }
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }

            public object[] ConvertBack(
                object value, 
                Type[] targetTypes, 
                object parameter, 
                System.Globalization.CultureInfo culture)
            {
                // Returns null for any input.
                return null;
            }
        }
    }
}
