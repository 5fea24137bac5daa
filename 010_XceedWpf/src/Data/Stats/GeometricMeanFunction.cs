/*
 * Computes the geometric mean of one source property as the count-th root of the product of its
 * values. A CountFunction prerequisite supplies the count, and Accumulate multiplies positive
 * values into a ulong, double or decimal product chosen from the source type. Parent functions
 * multiply their children's products, so each result carries its raw product as well as its mean.
 * For example, the values 2 and 8 give a product of 16, a count of 2, and a mean of 4.
 */
using System;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Represents a statistics function which gets the geometric mean of a data set.
	/// </summary>
	public class GeometricMeanFunction : CumulativeStatFunction
	{
		private TypeCode m_accumulationType;
		/// <summary>
		/// Cached prerequisite array; it is filled only once the function is sealed.
		/// </summary>
		private StatFunction[] m_prerequisites;
		/// <summary>
		/// Set only from the prerequisite count, and used as the root index in GetResult.
		/// </summary>
		private long m_count;

		/// <summary>
		/// Only the product matching m_accumulationType is updated; the other two stay at 1.
		/// </summary>
		private ulong m_ulongProduct;
		private double m_doubleProduct;
		private decimal m_decimalProduct;

		public GeometricMeanFunction() : base()
		{

		}

		public GeometricMeanFunction( string resultPropertyName, string sourcePropertyName )
			: base( resultPropertyName, sourcePropertyName )
		{

		}

		internal protected override StatFunction[] PrerequisiteFunctions
		{
			get
			{
				StatFunction[] result = m_prerequisites;

				if( result == null )
				{
					// The two-argument CountFunction leaves IncludeNullValues false, so null and
					// DBNull rows are not counted.
					result = new StatFunction[ 1 ]
					{
						new CountFunction( "GeometricMeanFunction.Count", this.SourcePropertyName )
					};

					// Store when possible.
					if( this.IsSealed )
						m_prerequisites = result;
				}

				return result;
			}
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

			// Source types not listed, such as string, leave m_accumulationType unchanged; if no
			// listed type ever set it, no branch of Accumulate runs.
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
					// All integer types, signed ones included, go into an unsigned 64-bit product.
					m_accumulationType = TypeCode.UInt64;
					break;

				case TypeCode.Single:
				case TypeCode.Double:
					m_accumulationType = TypeCode.Double;
					break;

				case TypeCode.Decimal:
					m_accumulationType = TypeCode.Decimal;
					break;
			}
		}

		internal protected override void InitializePrerequisites( StatResult[] prerequisitesValues )
		{
			if( prerequisitesValues.Length != 1 )
				throw new ArgumentException( "The prerequisite initializers do not match the PrerequisiteFunctions." );

			// The nested array represent the Count of every group
			m_count = Convert.ToInt64( prerequisitesValues[ 0 ].Value );

			// A zero count is rejected here, before any row is processed, because GetResult uses
			// 1/m_count as the exponent.
			if( m_count == 0 )
				throw new DivideByZeroException();
		}

		internal protected override void Reset()
		{
			// The products start at 1, the identity for multiplication.
			m_ulongProduct = 1;
			m_doubleProduct = 1;
			m_decimalProduct = 1;
			m_count = 0;
		}

		internal protected override void Accumulate( object[] values )
		{
			if( !StatFunction.CanProcessValues( values, 1 ) )
				return;

			switch( m_accumulationType )
			{
				case TypeCode.UInt64:
					// For a negative signed input, Convert.ToUInt64 throws OverflowException
					// before the zero check is reached.
					ulong ulongValue = Convert.ToUInt64( values[ 0 ] );

					if( ulongValue == 0 )
						throw new InvalidValueException( "The geometric mean can only be calculated on elements whose values are greater than zero." );

					// The checked multiply throws OverflowException once the product passes
					// ulong.MaxValue.
					m_ulongProduct = checked( m_ulongProduct * ulongValue );
					break;

				case TypeCode.Double:
					double doubleValue = Convert.ToDouble( values[ 0 ] );

					// Written as !(x > 0) so that NaN is rejected along with zero and negative
					// values.
					if( !( doubleValue > 0 ) )
						throw new InvalidValueException( "The geometric mean can only be calculated on elements whose values are greater than zero." );

					m_doubleProduct *= doubleValue;
					break;

				case TypeCode.Decimal:
					decimal decimalValue = Convert.ToDecimal( values[ 0 ] );

					if( decimalValue <= 0 )
						throw new InvalidValueException( "The geometric mean can only be calculated on elements whose values are greater than zero." );

					m_decimalProduct *= decimalValue;
					break;
			}
		}

		internal protected override void AccumulateChildResult( StatResult childResult )
		{
			// Children are combined by their Product, not their Value, because roots cannot be
			// multiplied back into a single mean.
			GeometricMeanResult geometricMeanResult = ( GeometricMeanResult )childResult;

			switch( m_accumulationType )
			{
				case TypeCode.UInt64:
					m_ulongProduct = checked( m_ulongProduct * Convert.ToUInt64( geometricMeanResult.Product ) );
					break;

				case TypeCode.Double:
					m_doubleProduct *= Convert.ToDouble( geometricMeanResult.Product );
					break;

				case TypeCode.Decimal:
					m_decimalProduct *= Convert.ToDecimal( geometricMeanResult.Product );
					break;
			}
		}

		internal protected override StatResult GetResult()
		{
			object geometricMean = null;
			object product = null;

			switch( m_accumulationType )
			{
				case TypeCode.UInt64:
					product = m_ulongProduct;
					// Math.Pow works in double, so the ulong and decimal products are converted
					// and the mean is always a double.
					geometricMean = Math.Pow( Convert.ToDouble( m_ulongProduct ), 1d / m_count );
					break;

				case TypeCode.Double:
					product = m_doubleProduct;
					geometricMean = Math.Pow( m_doubleProduct, 1d / m_count );
					break;

				case TypeCode.Decimal:
					product = m_decimalProduct;
					geometricMean = Math.Pow( Convert.ToDouble( m_decimalProduct ), 1d / m_count );
					break;
			}

			return new GeometricMeanResult( geometricMean, product );
		}


		/// <summary>
		/// Carries the raw product next to the mean so that AccumulateChildResult can combine child
		/// groups.
		/// </summary>
		private class GeometricMeanResult : StatResult
		{
			private object m_product;

			public GeometricMeanResult( object value, object product )
				: base( value )
			{
				m_product = product;
			}

			public object Product
			{
				get { return m_product; }
			}
		}
	}
}
