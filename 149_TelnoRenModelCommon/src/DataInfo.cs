using System;
using System.Globalization;
using TelnoRen.Common;
using TelnoRen.Common.Exceptions;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Common
{
    /// <summary>
    /// A Value Object describing a numeric data value and its associated observation time.
    /// </summary>
    [Serializable]
    public struct DataInfo : IEquatable<DataInfo>
    {
        /// <summary>
        /// Counts as null only when unit, value and time all match exactly, so a genuine 0.0
        /// reading in the Unknown unit at time zero also reports IsNull.
        /// </summary>
        private static readonly DataInfo _nullInstance = new DataInfo(SIUnitTypes.Unknown, 0.0, TimeSpan.Zero);

        /// <summary>
        /// Initializes a new instance of the <see cref="DataInfo"/> struct.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <param name="value">The value.</param>
        /// <param name="time">The time.</param>
        public DataInfo(SIUnitTypes unit, double value, TimeSpan time)
            : this()
        {
            Unit = unit;
            Time = time;
            Value = value;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public double Value { get; set; }

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit.</value>
        public SIUnitTypes Unit { get; set; }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        public TimeSpan Time { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is numeric.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is numeric; otherwise, <c>false</c>.
        /// </value>
        public bool IsNumeric
        {
            get
            {
                // A failed conversion is logged at debug level and reported as non-numeric rather
                // than thrown.
                try
                {
                    Convert.ToDouble(Value, new CultureInfo("en-US"));
                    return true;
                }
                catch (InvalidCastException ex)
                {
                    Log.Model.Debug("Value [" + Value + "] is not numeric. " + ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is null.
        /// </summary>
        /// <value><c>true</c> if this instance is null; otherwise, <c>false</c>.</value>
        public bool IsNull
        {
            get
            {
                return Equals(_nullInstance);
            }
        }

        /// <summary>
        /// Gets the null instance.
        /// </summary>
        /// <value>The null instance.</value>
        public static DataInfo NullInstance
        {
            get
            {
                return _nullInstance;
            }
        }

        /// <summary>
        /// Equalses the specified data info.
        /// </summary>
        /// <param name="dataInfo">The data info.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="DataInfo"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(DataInfo dataInfo)
        {
            // Double.Equals treats two NaN values as equal, so two NaN readings compare equal here
            // even though NaN == NaN is false for raw doubles.
            if (!Unit.Equals(dataInfo.Unit)) {
                return false;
            }

            if (!Value.Equals(dataInfo.Value)) {
                return false;
            }

            if (!Time.Equals(dataInfo.Time)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the value string using current culture.
        /// </summary>
        /// <returns>A string representation of the value.</returns>
        public string GetValueString()
        {
            return GetValueString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Gets the value string using the given culture.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <returns>A string representation of the value.</returns>
        public string GetValueString(CultureInfo culture)
        {
            // Probabilities show no decimals and everything else shows two, in the given culture:
            // 3.14159 gives "3.14", or "3,14" under de-DE, followed by the unit abbreviation.
            string formatString = Unit == SIUnitTypes.Probability ? "#0" : "#0.00";

            if (IsNumeric) {
                return Value.ToString(formatString, culture) + " " + SIUnits.GetAbbreviation(Unit);
            }

            // Fallback uses the default double formatting of the current culture, not the culture
            // passed in.
            return Value + " " + SIUnits.GetAbbreviation(Unit);
        }

        /// <summary>
        /// Converts the DataInfo object to the newUnit.
        /// </summary>
        /// <param name="newUnit">The unit to convert the value to.</param>
        /// <returns>DataInfo - with updated Value and Unit</returns>
        public DataInfo ConvertTo(SIUnitTypes newUnit)
        {
            // Works on a copy of this struct, so the instance ConvertTo is called on keeps its old
            // value and unit.
            DataInfo tempData = this;

            // Only InvalidCastException is turned into NullInstance; any other exception from the
            // conversion propagates to the caller.
            try {
                double val = tempData.Value;

                tempData.Value = SIUnits.ToUnit(val, Unit, newUnit);
                tempData.Time = Time;
                tempData.Unit = newUnit;

                return tempData;
            } catch (InvalidCastException ex) {
                Log.Model.Debug("Could not cast value to double, so can't convert data [" + tempData.Value + "] to Unit [" + SIUnits.GetAbbreviation(newUnit) + "].");
                Log.Model.Debug("Error. " + ex);
            }

            // Callers can detect a failed conversion through IsNull.
            return NullInstance;
        }

        /// <summary>
        /// Adds the specified DataInfo objects.
        /// </summary>
        /// <param name="lh">The lh.</param>
        /// <param name="rh">The rh.</param>
        /// <returns>A new DataInfo object with lh.Unit, lh.Value + rh.Value, lh.Time
        /// </returns>
        public static DataInfo operator +(DataInfo lh, DataInfo rh)
        {
            // Units must match exactly, with no conversion between related units, and the result
            // takes lh.Time: 2 m at 1 s plus 3 m at 5 s gives 5 m at 1 s.
            if (IsCompatible(lh, rh) && lh.IsNumeric && rh.IsNumeric) {
                return new DataInfo(lh.Unit, lh.Value + rh.Value, lh.Time);
            }

            throw new TelnoRenException(string.Format("DataInfo objects were not compatible or not numeric. [{0}] and [{1}] units.", lh.Unit, rh.Unit));
        }

        /// <summary>
        /// Adds a value to the current DataInfo.
        /// </summary>
        /// <param name="lh">The lh.</param>
        /// <param name="rhValue">The rh value.</param>
        /// <returns>Current DataInfo with a new value</returns>
        public static DataInfo operator +(DataInfo lh, double rhValue)
        {
            if (lh.IsNumeric) {
                // lh is a copy of the caller's value, so the caller sees the change only by
                // assigning the result, as in x += 1.0; unit and time are kept.
                lh.Value = lh.Value + rhValue;
                return lh;
            }

            throw new TelnoRenException("DataInfo object was not numeric. [" + lh.Unit + "]");
        }

        /// <summary>
        /// Subtracts the specified DataInfo objects.
        /// </summary>
        /// <param name="lh">The lh.</param>
        /// <param name="rh">The rh.</param>
        /// <returns>A new DataInfo object with lh.Unit, lh.Value - rh.Value, lh.Time
        /// </returns>
        public static DataInfo operator -(DataInfo lh, DataInfo rh)
        {
            // Same rules as addition: identical units and lh.Time kept, so 5 m at 1 s minus 3 m at
            // 5 s gives 2 m at 1 s.
            if (IsCompatible(lh, rh) && lh.IsNumeric && rh.IsNumeric) {
                return new DataInfo(lh.Unit, lh.Value - rh.Value, lh.Time);
            }

            throw new TelnoRenException(string.Format("DataInfo objects were not compatible or not numeric. [{0}] and [{1}] units.", lh.Unit, rh.Unit));
        }

        /// <summary>
        /// Subtracts a value to the current DataInfo.
        /// </summary>
        /// <param name="lh">The lh.</param>
        /// <param name="rhValue">The rh value.</param>
        /// <returns>Current DataInfo with a new value</returns>
        public static DataInfo operator -(DataInfo lh, double rhValue)
        {
            if (lh.IsNumeric) {
                lh.Value = lh.Value - rhValue;
                return lh;
            }

            throw new TelnoRenException("DataInfo object was not numeric. [" + lh.Unit + "]");
        }

        /// <summary>
        /// Determines whether the specified object is not equal.
        /// </summary>
        /// <param name="dataInfo1">The data info1.</param>
        /// <param name="dataInfo2">The data info2.</param>
        /// <returns>
        /// 	<c>true</c> if the specified object is not equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator !=(DataInfo dataInfo1, DataInfo dataInfo2)
        {
            return !dataInfo1.Equals(dataInfo2);
        }

        /// <summary>
        /// Determines whether the specified object is equal.
        /// </summary>
        /// <param name="dataInfo1">The data info1.</param>
        /// <param name="dataInfo2">The data info2.</param>
        /// <returns>
        /// 	<c>true</c> if the specified object is equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator ==(DataInfo dataInfo1, DataInfo dataInfo2)
        {
            return dataInfo1.Equals(dataInfo2);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with this instance.</param>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) {
                return false;
            }

            if (!(obj is DataInfo)) {
                return false;
            }

            DataInfo data = (DataInfo)obj;
            if (ReferenceEquals(data, null)) {
                return false;
            }

            return Equals(data);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // Combines the same three fields that Equals compares, so equal instances always hash
            // alike.
            int hash = Unit.GetHashCode();
            hash = 29 * hash + Value.GetHashCode();
            hash = 29 * hash + Time.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Determines whether the specified <see cref="DataInfo"/> are compatible.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The <see cref="DataInfo"/> to compare with A.</param>
        /// <returns>
        /// 	<c>true</c> if they are compatible; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsCompatible(DataInfo a, DataInfo b)
        {
            // Compatibility is unit equality only; values are not converted to a common unit
            // first.
            return a.Unit == b.Unit;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="DataInfo"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents the current <see cref="DataInfo"/>.
        /// </returns>
        public override string ToString()
        {
            // Uses the current culture through GetValueString().
            return "Time: " + Time + " Value: " + GetValueString();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A clone of DataInfo object.</returns>
        public DataInfo Clone()
        {
            return new DataInfo(Unit, Value, Time);
        }
    }
}
