/*
 * Formats launch monitor readings for single-value bindings: the bound value is the reading, and
 * the unit system arrives as the converter parameter. The static constructor creates one instance
 * each of five converter classes and publishes it through a static property with a private setter,
 * so every binding shares it; none of the converters keeps fields. Smash factor, speed, distance
 * and angle use the same rounding and unit factors as the multi-binding converters in
 * LMValueConverter. Spin appends " rpm" to the raw value without conversion. ConvertBack on every
 * converter returns 0.0 whatever it is given.
 */
namespace TelnoRen.Present.ValueConverters
{
	using System;
	using System.Windows.Data;

	using TelnoRen.Model.Common;
	using System.Globalization;
    using TelnoRen.Model.Interfaces;

    public static class LMDataConverter
    {
        /// <summary>
        /// Runs once, before the first access to any of the five properties. These are the only
        /// assignments, so each property always returns the same instance.
        /// </summary>
        static LMDataConverter()
        {
            SmashFactor = new SmashFactorConverter();
            Speed = new SpeedConverter();
            Distance = new DistanceConverter();
            Angle = new AngleConverter();
            Spin = new SpinConverter();
        }

        public static IValueConverter SmashFactor
        {
            get;
            private set;
        }

        public static IValueConverter Speed
        {
            get;
            private set;
        }

        public static IValueConverter Distance
        {
            get;
            private set;
        }

        public static IValueConverter Angle
        {
            get;
            private set;
        }

        public static IValueConverter Spin
        {
            get;
            private set;
        }

        #region VALUE CONVERTER CLASSES

        /// <summary>
        /// SmashFactor Value Converter
        /// </summary>
        private class SmashFactorConverter : IValueConverter
        {
            /// <summary>
            /// Rounds to two decimal places with no unit. The unit system only decides between this
            /// text and blank output.
            /// </summary>
            public object Convert(
                object theValue, 
                Type targetType, 
                object theParameter, 
                System.Globalization.CultureInfo culture)
            {
                if (theValue == null)
                {
                    return String.Empty;
                }

                // A null parameter fails this test and throws. AngleConverter and SpinConverter
                // instead return blank text for a null parameter.
                if (!(theParameter is UnitSystem))
                {
                    throw new ArgumentException("Must be of type UnitSystem", "parameter");
                }

                // This unboxing cast is outside the try block. A value that is not a boxed double,
                // such as an int or a decimal, throws InvalidCastException to the binding rather
                // than giving blank text.
                var numericValue = (Double)theValue;
                var unitSystem = (UnitSystem)theParameter;

                try
                {
                    switch (unitSystem)
                    {
                        case UnitSystem.Imperial:
                        case UnitSystem.Metric:
                            // ToString uses the thread's current culture, so 1.4837 becomes "1.48"
                            // or "1,48".
                            return Math.Round(numericValue, 2).ToString();

                        default:
                            // This is caught just below, so an undefined UnitSystem value shows
                            // blank text.
                            throw new NotImplementedException("Unknown unit system.");
                    }
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }

            /// <summary>
            /// Converts a value back
            /// </summary>
            public object ConvertBack(object theValue, Type targetType, object theParameter, CultureInfo culture)
            {
              // Returns 0.0 for any input, so any write-back through this converter gives the
              // source 0.0.
              return 0.0;
            }
        }

        /// <summary>
        /// Speed Value Converter
        /// </summary>
        private class SpeedConverter : IValueConverter
        {
            /// <summary>
            /// Treats the value as metres per second and shows whole km/h or mph.
            /// </summary>
            public object Convert(
                object theValue,
                Type theTargetType,
                object theParameter,
                System.Globalization.CultureInfo theCulture)
            {
                if (theValue == null)
                {
                    return String.Empty;
                }

                if (!(theParameter is UnitSystem))
                {
                    throw new ArgumentException("Must be of type UnitSystem", "parameter");
                }

                // Both casts stay outside the try block, so only the unit switch falls back to
                // blank text.
                var numericValue  = (Double)theValue;
                var unitSystem    = (UnitSystem)theParameter;

                try
                {
                    switch (unitSystem)
                    {
                        case UnitSystem.Metric:
                            // For example, 40 m/s × 3.6 = 144 gives "144 km/h". Math.Round without
                            // a mode rounds halves to even.
                            return String.Format(
                                       "{0} km/h", 
                                       Math.Round(numericValue * 3.6));

                        case UnitSystem.Imperial:
                            // For example, 40 × 2.2371 = 89.484 rounds to "89 mph".
                            return String.Format(
                                       "{0} mph", 
                                       Math.Round(numericValue * 2.2371));

                        default:
                            throw new NotImplementedException("Unknown unit system.");
                    }
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }

            /// <summary>
            /// Converts a value back
            /// </summary>
            public object ConvertBack(object theValue, Type theTargetType, object theParameter, CultureInfo theCulture)
            {
                // Always returns 0.0, as the other converters here do.
                return 0.0;
            }
        }

        /// <summary>
        /// Distance Value Converter
        /// </summary>
        private class DistanceConverter : IValueConverter
        {
            /// <summary>
            /// Treats the value as metres and shows whole metres or whole yards.
            /// </summary>
            public object Convert(
                object theValue, 
                Type theTargetType, 
                object theParameter, 
                System.Globalization.CultureInfo theCulture)
            {
                if (theValue == null)
                {
                    return String.Empty;
                }

                if (!(theParameter is UnitSystem))
                {
                    throw new ArgumentException("Must be of type UnitSystem", "parameter");
                }

                var numericValue = (Double)theValue;
                var unitSystem = (UnitSystem)theParameter;

                try
                {
                    switch (unitSystem)
                    {
                        case UnitSystem.Metric:
                            // Halves round to even, so 150.5 gives "150 m".
                            return String.Format(
                                        "{0} m", 
                                        Math.Round(numericValue));

                        case UnitSystem.Imperial:
                            // 1.0936133 is yards per metre, so 200 gives 218.72 and shows as "219
                            // yds".
                            return String.Format(
                                        "{0} yds", 
                                        Math.Round(numericValue * 1.0936133));

                        default:
                            throw new NotImplementedException("Unknown unit system.");
                    }
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }

            /// <summary>
            /// Converts a value back
            /// </summary>
            public object ConvertBack(object theValue, Type theTargetType, object theParameter, CultureInfo theCulture)
            {
              return 0.0;
            }
        }

        /// <summary>
        /// Angle Value Converter
        /// </summary>
        private class AngleConverter : IValueConverter
        {
            public object Convert(
                object theValue, 
                Type theTargetType, 
                object theParameter, 
                System.Globalization.CultureInfo theCulture)
            {
                // The parameter is checked for null before the type test. An unset unit therefore
                // gives blank text here rather than the ArgumentException thrown by the three
                // converters above.
                if (theValue == null || theParameter == null)
                {
                    return String.Empty;
                }

                if (!(theParameter is UnitSystem))
                {
                    throw new ArgumentException("Must be of type UnitSystem", "parameter");
                }

                var numericValue = (Double)theValue;
                var unitSystem = (UnitSystem)theParameter;

                try
                {
                    switch (unitSystem)
                    {
                        case UnitSystem.Imperial:
                        case UnitSystem.Metric:
                            // Both unit systems share one decimal place and a degree sign, so
                            // 12.36 gives "12.4 °".
                            return string.Format("{0} °", Math.Round(numericValue, 1));

                        default:
                            throw new NotImplementedException("Unknown unit system.");
                    }
                }
                catch (Exception)
                {
                    return String.Empty;
                }
            }

            /// <summary>
            /// Converts a value back
            /// </summary>
            public object ConvertBack(
                object theValue, 
                Type theTargetType, 
                object theParameter, 
                System.Globalization.CultureInfo theCulture)
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Spin Value Converter
        /// </summary>
        private class SpinConverter : IValueConverter
        {
            /// <summary>
            /// Makes no type test, does no rounding and does no unit conversion.
            /// </summary>
            public object Convert(
                object theValue, 
                Type theTargetType, 
                object theParameter, 
                System.Globalization.CultureInfo theCulture)
            {
                // The parameter must be non-null but is not otherwise read. Any non-null object,
                // whether a UnitSystem or not, leads to the text below.
                if (theValue == null || theParameter == null)
                {
                    return String.Empty;
                }

                // String concatenation calls the value's ToString with the current culture: a
                // double 2650.4 gives "2650.4 rpm", and an int 2650 gives "2650 rpm".
                return theValue + " rpm";
            }

            /// <summary>
            /// Converts a value back
            /// </summary>
            public object ConvertBack(
                object theValue, 
                Type theTargetType, 
                object theParameter, 
                System.Globalization.CultureInfo theCulture)
            {
                // Returns 0.0 regardless of the text passed back.
                return 0.0;
            }
        }
        #endregion
    }
}
