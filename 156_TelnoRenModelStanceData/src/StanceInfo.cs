/*
 * Derives a stance's width, signed depth, angle, centre and forward, neutral or reverse
 * orientation from the centres of a left and a right footprint. It also acts as an NHibernate user
 * type that stores a stance in one string column. The constructor clones both feet and computes
 * every derived value once. The derived properties have private setters, so setting LeftFoot or
 * RightFoot afterwards does not recompute them. Equality and hashing use only width, depth,
 * orientation and angle. DeepCopy, Replace, Assemble and Disassemble all go through Clone, which
 * rebuilds the stance from the stored feet and raw sample.
 */
using System;
using NHibernate;
using NHibernate.Engine;
using NHibernate.Type;
using NHibernate.UserTypes;
using NHibernate.SqlTypes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Common.Units;
using System.Collections;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.StanceData
{
    /// <summary>
    /// Represents the orientation and size of a stance (feet planted on a surface)
    /// Tracks left and right footprints so they may be retrieved later.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed.")]
    public class StanceInfo : IUserType, IStanceInfo
    {
        private const string DegreeChar = "°";
        
        /// <summary>
        /// Half-width of the neutral band. A depth from -5 cm to +5 cm inclusive counts as Neutral.
        /// </summary>
        public static readonly SIDistance NeutralDepthTolerance = SIDistance.FromCentimeters(5.0);
        /// <summary>
        /// A fixed culture so the persisted numbers always use a period as the decimal separator,
        /// whatever the machine's culture.
        /// </summary>
        private static readonly CultureInfo Culture = new CultureInfo("en-US");

        public bool IsValid
        {
            // This is false when either foot was null at construction. In that case width, depth
            // and centre are zero, and angle and orientation keep their default values.
            get { return LeftFoot != null && RightFoot != null; }
        }

        public IFootPrint LeftFoot { get; set; }

        public IFootPrint RightFoot { get; set; }

        public double StanceAngle { get; private set; }
        public SIDistance2D Centre { get; private set; }

        public SIDistance StanceDepth { get; private set; }

        public SIDistance StanceWidth { get; private set; }

        public StanceInfo(IFootPrint leftFoot, IFootPrint rightFoot, IPressureSample rawData)
        {
            GenerateFrom(leftFoot, rightFoot);
            this.RawData = rawData;
        }

        /// <summary>
        /// Computes the derived values from the feet passed in, not from the clones it stores.
        /// Those clones carry the same Center, so the results match.
        /// </summary>
        private void GenerateFrom(IFootPrint leftFoot, IFootPrint rightFoot)
        {
            if (leftFoot == null || rightFoot == null)
            {
                StanceWidth = SIDistance.FromMeters(0);
                StanceDepth = SIDistance.FromMeters(0);
                Centre = SIDistance2D.FromMeters(0, 0);

                return;
            }

            LeftFoot = leftFoot.Clone();
            RightFoot = rightFoot.Clone();

            // Width is unsigned, while depth is left Y minus right Y and keeps its sign. Example:
            // left centre (0.1, 0.3) m and right centre (0.5, 0.2) m give a width of 0.4 m and a
            // depth of 0.1 m.
            StanceWidth = SIDistance.FromMeters(Math.Abs(rightFoot.Center.X.Meters - leftFoot.Center.X.Meters));
            StanceDepth = SIDistance.FromMeters((leftFoot.Center.Y.Meters) - (rightFoot.Center.Y.Meters));

            // Because width is never negative, Atan2 yields -90 to 90 degrees. For the example
            // above, atan2(0.1, 0.4) is about 0.245 rad, or 14.04°. The value is rounded to single
            // precision before being stored as a double.
            StanceAngle = Convert.ToSingle(RadiansToDegrees(Math.Atan2(StanceDepth.Meters, StanceWidth.Meters)));

            Centre = (leftFoot.Center + rightFoot.Center) / 2;

            // With the example depth of 10 cm, the second branch is taken and the stance is
            // Forward.
            if (StanceDepth < -NeutralDepthTolerance)
            {
                Orientation = StanceOrientation.Reverse;
            }
            else if (StanceDepth > NeutralDepthTolerance)
            {
                Orientation = StanceOrientation.Forward;
            }
            else
            {
                Orientation = StanceOrientation.Neutral;
            }
        }


        /// <summary>
        /// The feet, centre, raw data and TimeSpan do not take part, so two stances built from
        /// different feet with the same measurements compare equal.
        /// </summary>
        public bool Equals(IStanceInfo other)
        {
            if (ReferenceEquals(null, other))
                return false;

            if (StanceWidth != other.StanceWidth)
                return false;

            if (StanceDepth != other.StanceDepth)
                return false;

            if (!Equals(Orientation, other.Orientation))
                return false;

            if (StanceAngle != other.StanceAngle)
                return false;

            return true;
        }

        public static bool operator !=(StanceInfo a, StanceInfo b)
        {
            // Identical references, including two nulls, are equal, so this returns false before
            // any null check or Equals call.
            if (Object.ReferenceEquals(a, b))
            {
                return false;
            }

            // if one is null, but not both, return true.
            if (((object)a == null) || ((object)b == null))
            {
                return true;
            }

            return !a.Equals(b);
        }

        public static bool operator ==(StanceInfo a, StanceInfo b)
        {
            if (Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // if one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            // Null and any IStanceInfo implementation other than StanceInfo return false here.
            if (obj is StanceInfo == false)
                return false;

            return Equals((IStanceInfo) ((StanceInfo) obj));
        }

        public override int GetHashCode()
        {
            // Combines the same four values Equals compares, each step multiplying the running
            // result by 29, so equal stances hash alike.
            int result = StanceWidth.GetHashCode();
            result = 29 * result + StanceDepth.GetHashCode();
            result = 29 * result + Orientation.GetHashCode();
            result = 29 * result + StanceAngle.GetHashCode();
            return result;
        }

        public StanceOrientation Orientation { get; private set; }

        public string AngleString
        {
            // Formats with the current culture, unlike the persisted string. For example, 14.04
            // becomes "14.0°".
            get { return StanceAngle.ToString("#0.0") + DegreeChar; }
        }
 
        public string WidthString
        {
            get { return StanceWidth.Centimeters.ToString("#0.0") + " cm"; }
        }

        public string DepthString
        {
            get { return StanceDepth.Centimeters.ToString("#0.0") + " cm"; }
        }

        #region [IUserType Members]
        public string[] PropertyNames
        {
            // Index 0 is width and index 1 is depth, matching the cases in GetPropertyValue and
            // the two Double entries below.
            get { return new[] { "StanceWidth", "StanceDepth" }; }
        }
        /// <summary>
        /// Property Widths is pivotal.  We have to say that it's a Double so NHibernate knows how to execute the retrieval.
        /// </summary>
        public IType[] PropertyOrientations
        {
            get { return new NullableType[] { NHibernateUtil.Double, NHibernateUtil.Double }; }
        }

        public Type ReturnedOrientation
        {
            get { return typeof(StanceInfo); }
        }

        public Type ReturnedType
        {
            get { return typeof(StanceInfo); }
        }

        ///<summary>
        /// Compare two instances of the class mapped by this type for persistence "equality"
        ///</summary>
		public bool Equals(object x, object y)
		{
			if (x == y)
			{
				return true;
			}

			if (x == null || y == null)
			{
				return false;
			}

            return x.Equals(y);
		}

        public int GetHashCode(object x)
        {
            return x.GetHashCode();
        }

        public object NullSafeGet(IDataReader rs, string[] names, object owner)
        {
            // Returns null for every row without reading any column.
            return null;
        }

        /// <summary>
        /// Write the property to the database as width and depth in centimeters.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="value"></param>
        /// <param name="index"></param>
        public void NullSafeSet(IDbCommand cmd, object value, int index)
        {
            if (value == null)
            {
                ((IDataParameter)((IList)cmd.Parameters)[index]).Value = DBNull.Value;
                return;
            }
            
            var stanceInfo = AsStanceInfo(value);

            string s = null;
            if (stanceInfo != null)
            {
                // Writes width and depth in centimetres joined by '#'. For example, a width of 40
                // cm and a depth of 10 cm give "40#10".
                s = string.Format(
                    "{0}#{1}",
                    stanceInfo.StanceWidth.Centimeters.ToString(Culture),
                    stanceInfo.StanceDepth.Centimeters.ToString(Culture));
            }


            ((IDataParameter)((IList)cmd.Parameters)[index]).Value = (object)s ?? DBNull.Value;
        }

        /// <summary>
        /// return a deep copy of the persistent data.
        /// All we need is a copy, there is no deep copy necessary here, as the structure is not deep
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object DeepCopy(object value)
        {
            if (value == null)
            {
                return null;
            }

            var stanceInfo = (StanceInfo)value;
            // Clone runs the constructor again, so the feet are cloned afresh and every derived
            // value is recomputed.
            return stanceInfo.Clone();
        }


        /// <summary>
        /// Returns a copy of the original.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
		public object Replace(object original, object target, object owner)
		{
            return ((StanceInfo)original).Clone();
		}

        public object Assemble(object cached, object owner)
        {
            return ((StanceInfo)cached).Clone();
        }

        public object Disassemble(object value)
        {
            return ((StanceInfo)value).Clone();
        }

        /// <summary>
        /// The SQL type used by this type.  
        /// </summary>
        public SqlType[] SqlTypes
        {
            // A single string column, matching the one parameter that NullSafeSet fills.
            get { return new SqlType[] {new SqlType(DbType.String)}; }
        }
        #endregion

        #region [IMutableType Members]
        /// <summary>
        /// Reports the type as immutable, in line with SetPropertyValue always throwing.
        /// </summary>
        public bool IsMutable { get { return false; } }
        #endregion

        #region [IUserCollectionType Members]
        public object GetPropertyValue(object component, int property)
        {
            var vector = (StanceInfo)component;

            switch (property)
            {
                case 0:
                    return vector.StanceWidth.Centimeters;
                case 1:
                    return vector.StanceDepth.Centimeters;
                default:
                    // Any index other than 0 or 1 throws, since only width and depth are exposed.
                    throw new Exception(string.Format("No implementation for property index of '{0}'.",property));
            }
        }

        private static StanceInfo AsStanceInfo(object value)
        {
            if (value == null)
            {
                return null;
            }

            var stanceInfo = value as StanceInfo;
            if (stanceInfo == null)
            {
                // A non-null value of any other type throws rather than being treated as null.
                throw new Exception(string.Format("Expected '{0}' but recieved '{1}'.", typeof(StanceInfo), value.GetType()));
            }

            return stanceInfo;
        }

        public void SetPropertyValue(object component, int property, object value)
        {
            throw new Exception(string.Format("Can not set property on {0}, it is immutable.", typeof(StanceInfo)));
        }
        #endregion

        #region [ICompositeUserType Members]
        public object NullSafeGet(IDataReader dr, string[] names, ISessionImplementor session, object owner)
        {
            // The session overloads ignore the session and delegate to the session-free members or
            // to DeepCopy.
            return NullSafeGet(dr, names, owner);
        }

        public void NullSafeSet(IDbCommand cmd, object value, int index, ISessionImplementor session)
        {
            NullSafeSet(cmd, value, index);
        }

        public object Disassemble(object value, ISessionImplementor session)
        {
            return DeepCopy(value);
        }

        public object Assemble(object cached, ISessionImplementor session, object owner)
        {
            return DeepCopy(cached);
        }

        public object Replace(object original, object target, ISessionImplementor session, object owner)
        {
            return DeepCopy(original);
        }
        #endregion

        private static double RadiansToDegrees(double radians)
        {
            // Divides by a full turn and scales to 360 degrees. For example, π/2 gives 0.25 × 360
            // = 90.
            return radians / (System.Math.PI * 2.0) * 360.0;
        }

        private object Clone()
        {
            // Passes the already-cloned feet, which the constructor clones again. The same RawData
            // reference is handed over without copying.
            return new StanceInfo(LeftFoot, RightFoot, RawData);
        }

        /// <summary>
        /// Set only by the constructor or directly, and carried into clones as the same reference.
        /// </summary>
        public IPressureSample RawData { get; set; }

        /// <summary>
        /// Neither the constructor nor Clone sets this, so a clone always holds the default
        /// DateTime.
        /// </summary>
        public DateTime TimeSpan { get; set; }
    }
}
