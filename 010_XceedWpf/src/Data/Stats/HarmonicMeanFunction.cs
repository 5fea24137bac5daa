/*
 * Computes the harmonic mean of one source property as the count divided by the sum of
 * reciprocals. Accumulate adds 1/x for each positive value, in decimal for decimal sources and in
 * double otherwise. Child groups are combined by adding their sums and counts, which are carried
 * in HarmonicMeanResult. For example, 1, 2 and 4 give a sum of 1.75, a count of 3 and a mean of
 * about 1.714.
 */
using System;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Represents a statistics function which gets the harmonic mean of a data set.
	/// </summary>
	public class HarmonicMeanFunction : CumulativeStatFunction
	{
		/// <summary>
		/// Source types not listed in Initialize leave this unchanged, and then Accumulate's switch
		/// matches no case.
		/// </summary>
		private TypeCode m_accumulationType;
		private double m_doubleSum = 0;
		private decimal m_decimalSum = 0;
		/// <summary>
		/// Counted here rather than taken from a prerequisite, so it includes only the positive
		/// values that were accepted.
		/// </summary>
		private long m_count = 0;

		public HarmonicMeanFunction()
			: base()
		{
		}

		public HarmonicMeanFunction( string resultPropertyName, string sourcePropertyName )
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
					m_accumulationType = TypeCode.Double;
					break;

				case TypeCode.Decimal:
					m_accumulationType = TypeCode.Decimal;
					break;
			}
		}

		internal protected override void Reset()
		{
			m_doubleSum = 0;
			m_decimalSum = 0;
			m_count = 0;
		}

		internal protected override void Accumulate( object[] values )
		{
			if( !StatFunction.CanProcessValues( values, 1 ) )
				return;

			switch( m_accumulationType )
			{
				case TypeCode.Double:
					double doubleValue = ( values[ 0 ] is char ) ? ( char )values[ 0 ] : Convert.ToDouble( values[ 0 ] );

					// Zero and negative values are rejected because their reciprocal is undefined
					// or would break the mean.
					if( doubleValue <= 0 )
						throw new InvalidValueException( "The harmonic mean can only be calculated on elements whose values are greater than zero." );

					m_doubleSum += 1d / doubleValue;
					m_count = checked( m_count + 1 );

					break;

				case TypeCode.Decimal:
					decimal decimalValue = Convert.ToDecimal( values[ 0 ] );

					if( decimalValue <= decimal.Zero )
						throw new InvalidValueException( "The harmonic mean can only be calculated on elements whose values are greater than zero." );

					// Decimal reciprocals round to decimal precision, for example 1/3 =
					// 0.3333333333333333333333333333.
					m_decimalSum += decimal.One / decimalValue;
					m_count = checked( m_count + 1 );

					break;
			}
		}

		internal protected override void AccumulateChildResult( StatResult childResult )
		{
			HarmonicMeanResult harmonicMeanResult = ( HarmonicMeanResult )childResult;

			switch( m_accumulationType )
			{
				case TypeCode.Double:
					m_doubleSum += Convert.ToDouble( harmonicMeanResult.Sum );
					m_count = checked( m_count + harmonicMeanResult.Count );

					break;

				case TypeCode.Decimal:
					m_decimalSum += Convert.ToDecimal( harmonicMeanResult.Sum );
					m_count = checked( m_count + harmonicMeanResult.Count );

					break;
			}
		}

		internal protected override StatResult GetResult()
		{
			object harmonicMeanResult = null;
			object resultSum = null;

			// With no accepted values, both the mean and the sum stay null instead of dividing by
			// zero.
			if( m_count > 0 )
			{
				switch( m_accumulationType )
				{
					case TypeCode.Double:
						harmonicMeanResult = Convert.ToDouble( m_count ) / m_doubleSum;
						resultSum = m_doubleSum;

						break;

					case TypeCode.Decimal:
						// Decimal division keeps the result in decimal, matching the source type.
						harmonicMeanResult = ( decimal )m_count / m_decimalSum;
						resultSum = m_decimalSum;

						break;
				}
			}

			return new HarmonicMeanResult( harmonicMeanResult, resultSum, m_count );
		}


		/// <summary>
		/// Exposes the sum and count alongside the mean so that parent groups can merge children
		/// exactly.
		/// </summary>
		private class HarmonicMeanResult : StatResult
		{
			private object m_sum;
			private long m_count;

			public HarmonicMeanResult( object value, object sum, long count )
				: base( value )
			{
				m_sum = sum;
				m_count = count;
			}

			public object Sum
			{
				get { return m_sum; }
			}

			public long Count
			{
				get { return m_count; }
			}
		}
	}
}
