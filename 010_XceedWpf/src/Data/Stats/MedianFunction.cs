/*
 * Computes the median of one source property by keeping every accepted value in a sorted list.
 * AddValueSorted inserts each value at its binary-search position. GetResult then returns the
 * middle element for an odd count, or the average of the two middle elements for an even count.
 * Because it needs every value, the function has no child-result merge.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Represents a statistics function which gets the median of a data set.
	/// </summary>
	public class MedianFunction : StatFunction
	{
		/// <summary>
		/// Used only for even counts; it chooses double or decimal averaging.
		/// </summary>
		private TypeCode m_resultType;
		/// <summary>
		/// Kept in ascending order at all times by AddValueSorted.
		/// </summary>
		private List<object> m_values = new List<object>();

		public MedianFunction() : base()
		{
		}

		public MedianFunction( string resultPropertyName, string sourcePropertyName )
			: base( resultPropertyName, sourcePropertyName )
		{
		}


		internal protected override void Validate()
		{
			base.Validate();
			this.ValidateSourcePropertyName( 1 );
		}

		protected override void Initialize( Type[] sourcePropertyTypes )
		{
			base.Initialize( sourcePropertyTypes );

			TypeCode sourcePropertyTypeCode = Type.GetTypeCode( sourcePropertyTypes[ 0 ] );

			// Types not listed leave m_resultType unchanged; if no listed type set it, an even
			// count matches no branch and the result stays null.
			switch( sourcePropertyTypeCode )
			{
				case TypeCode.Char:
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
					m_resultType = TypeCode.Double;
					break;

				case TypeCode.Decimal:
					m_resultType = TypeCode.Decimal;
					break;
			}
		}

		internal protected override void Reset()
		{
			m_values.Clear();
		}

		internal protected override void Accumulate( object[] values )
		{
			if( !StatFunction.CanProcessValues( values, 1 ) )
				return;

			this.AddValueSorted( values[ 0 ] );
		}

		internal protected override StatResult GetResult()
		{
			int count = m_values.Count;
			object result = null;

			if( count > 0 )
			{
				if( count % 2 == 0 )
				{
					switch( m_resultType )
					{
						case TypeCode.Double:
							double leftValueDouble = MedianFunction.ToDoubleValue( m_values[ ( count / 2 ) - 1 ] );
							double rightValueDouble = MedianFunction.ToDoubleValue( m_values[ ( count / 2 ) ] );
							// Example: 1, 3, 5, 7 average the elements at indexes 1 and 2, giving
							// (3+5)/2 = 4.
							result = ( leftValueDouble + rightValueDouble ) / 2;
							break;

						case TypeCode.Decimal:
							decimal leftValueDecimal = Convert.ToDecimal( m_values[ ( count / 2 ) - 1 ] );
							decimal rightValueDecimal = Convert.ToDecimal( m_values[ ( count / 2 ) ] );
							result = ( leftValueDecimal + rightValueDecimal ) / 2;
							break;
					}
				}
				else
				{
					// For an odd count, the stored object is returned as it is, with no
					// conversion; for example 1, 3, 5 give 3.
					result = m_values[ ( count ) / 2 ];
				}
			}

			return new StatResult( result );
		}

		private static double ToDoubleValue( object value )
		{
			if( value is char )
				return ( double )( char )value;

			return Convert.ToDouble( value );
		}

		private void AddValueSorted( object value )
		{
			IComparable valueI = value as IComparable;

			// Values that cannot be compared cannot be placed in order, so they are rejected.
			if( valueI == null )
				throw new InvalidValueException( "The value is not of a supported numerical type." );

			int low = 0;
			int high = m_values.Count - 1;

			while( low <= high )
			{
				int mid = ( low + high ) / 2;
				int result = valueI.CompareTo( m_values[ mid ] );

				if( result > 0 )
				{
					low = mid + 1;
				}
				else if( result < 0 )
				{
					high = mid - 1;
				}
				else
				{
					// On an equal element, the search stops at once with low at that index, so the
					// new value is inserted just before it.
					low = mid;
					high = mid - 1;
				}
			}

			// After the search, low is the insertion index; the extra check advances it only when
			// the value is greater than the element there. Example: inserting 4 into [1,3,5] ends
			// with low = 2 and gives [1,3,4,5].
			if( low < m_values.Count )
			{
				if( valueI.CompareTo( m_values[ low ] ) > 0 )
					++low;
			}

			m_values.Insert( low, value );
		}
	}
}
