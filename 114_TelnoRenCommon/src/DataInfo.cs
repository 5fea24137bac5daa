using System;
using System.Diagnostics;
using System.Globalization;
using MelraLin.Utils.Types;
using TelnoRen.Services.Logging;

namespace TelnoRen.Common
{
    /// <summary>
    /// A value type holding a double value and the unit
    /// in which the value is recorded.
    /// </summary>
    public struct DataInfo : IEquatable<DataInfo>
    {
        #region Construction

        /// <summary>
        /// Unit, value and time are all kept as given; a null unit is allowed and is what
        /// NullInstance uses.
        /// </summary>
        public DataInfo(string unit, double value, TimeSpan time): this()
        {
            Unit = unit;
            Time = time;
            Value = value;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Both the arithmetic operators and equality compare this value exactly, so two values
        /// that differ only by rounding are neither equal nor compatible duplicates.
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// A null instance of DataInfo (all values are null).
        /// </summary>
        /// <value>The null instance.</value>
        public static DataInfo NullInstance { get; } = new DataInfo(null, 0, TimeSpan.Zero);

        /// <summary>
        /// The units in which this instance is recorded.
        /// </summary>
        /// <value>The unit.</value>
        public string Unit { get; set; }

        public TimeSpan Time { get; set; }

        public bool IsNumeric
        {
            get
            {
                try
                {
                    // Value is already a double, so this conversion does not throw for any value,
                    // including NaN and infinity, and the property returns true.
                    Convert.ToDouble(Value, CultureInfo.GetCultureInfo("en-US"));
                    return true;
                }
                catch (InvalidCastException e)
                {
                    Log.General.Debug(e, $"Value [{Value}] is not numeric. ");
                    return false;
                }
            }
        }

        /// <summary>
        /// Indicates whether the DataInfo object is a NullInstance.
        /// </summary>
        /// <value><c>true</c> if the DataInfo object is a NullInstance; otherwise, <c>false</c>.</value>
        /// <remarks>The reason why it's not <c>this == DataInfo.NullInstance</c> is because the 
        /// compiler issues a warning about comparing a struct with ==.</remarks>
        public bool IsNull => Equals(NullInstance);

        #endregion

        /// <summary>
        /// Compares this instance to another instance for equality.
        /// </summary>
        /// <param name="dataInfo">The instance.</param>
        /// <returns>Returns <c>true</c> if they are equal.</returns>
        public bool Equals(DataInfo dataInfo)
        {
            // Equality requires all three of unit, value and time to match; a null unit only
            // equals another null unit.
            if (!string.Equals(Unit, dataInfo.Unit)) return false;
            // Double.Equals treats NaN as equal to NaN, unlike the == operator on doubles, so two
            // NaN values compare equal here.
            if (!Value.Equals(dataInfo.Value)) return false;
            if (!Time.Equals(dataInfo.Time)) return false;
            return true;
        }

        /// <summary>
        /// Creates a string from this instance including the 
        /// measured value and the unit with respect to the current culture.
        /// </summary>
        /// <returns>The string.</returns>
        public string GetValueString()
        {
            return GetValueString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Creates a string from this instance including the 
        /// measured value and the unit with respect to the specified culture.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <returns>The string.</returns>
        public string GetValueString(CultureInfo culture)
        {
            // Percentages are shown without decimals and all other units with two, for example
            // 12.345 in "%" gives "12 %" and in "m" gives "12.35 m" in an English culture.
            string nStr = Unit == "%" ? "#0" : "#0.00";

            if (IsNumeric)
            {
                return Value.ToString(nStr, culture) + " " + Unit;
            }

            // With a null unit the result ends in a trailing space, because null concatenates as
            // an empty string.
            return Value + " " + Unit;
        }
        
        #region Operators

        public static DataInfo operator +(DataInfo lh, DataInfo rh)
        {
            if (IsCompatible(lh, rh) && lh.IsNumeric && rh.IsNumeric)
            {
                // The result keeps the left operand's time; the right operand's time is ignored.
                return new DataInfo(lh.Unit, lh.Value + rh.Value, lh.Time);
            }

            // Adding values with different units throws, because units are compared by exact
            // string match, with no conversion between units.
            throw new Exception("DataInfo objects were not compatible or not numeric. [" + lh.Unit + "] and [" + rh.Unit + "] units.");
        }

        public static DataInfo operator +(DataInfo lh, double rhValue)
        {
            if (lh.IsNumeric)
            {
                // lh is a copy of the struct passed by value, so changing it here leaves the
                // caller's instance untouched.
                lh.Value += rhValue;
                return lh;
            }
            throw new Exception("DataInfo object was not numeric. [" + lh.Unit + "]");
        }

        public static DataInfo operator -(DataInfo lh, DataInfo rh)
        {
            if (IsCompatible(lh, rh) && lh.IsNumeric && rh.IsNumeric)
            {
                return new DataInfo(lh.Unit, lh.Value - rh.Value, lh.Time);
            }

            throw new Exception("DataInfo objects were not compatible or not numeric. [" + lh.Unit + "] and [" + rh.Unit + "] units.");
        }

        public static DataInfo operator -(DataInfo lh, double rhValue)
        {
            if (lh.IsNumeric)
            {
                lh.Value -= rhValue;
                return lh;
            }
            throw new Exception("DataInfo object was not numeric. [" + lh.Unit + "]");
        }

        public static bool operator !=(DataInfo dataInfo1, DataInfo dataInfo2)
        {
            return !dataInfo1.Equals(dataInfo2);
        }

        public static bool operator ==(DataInfo dataInfo1, DataInfo dataInfo2)
        {
            return dataInfo1.Equals(dataInfo2);
        }

        #endregion

        /// <summary>
        /// Compares this instance to another object for equality.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>true if obj instanceof DataInfo and obj instance is equal to this instance.</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is DataInfo))
            {
                return false;
            }

            var info = (DataInfo)obj;
            return Equals(info);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Uses the same three fields as Equals, so equal instances always get the same hash; a
            // null unit contributes zero.
            int hash = Unit?.GetHashCode() ?? 0;
            hash = 29 * hash + Value.GetHashCode();
            hash = 29 * hash + Time.GetHashCode();
            return hash;
        }

        public static bool IsCompatible(DataInfo a, DataInfo b)
        {
            // Two null units count as compatible.
            return a.Unit == b.Unit;
        }

        public override string ToString()
        {
            return "Time: " + Time + " Value: " + GetValueString();
        }

        public DataInfo Clone()
        {
            // A plain copy is enough here, because all three fields are a value type or an
            // immutable string.
            return new DataInfo(Unit, Value, Time);
        }
    }
}
