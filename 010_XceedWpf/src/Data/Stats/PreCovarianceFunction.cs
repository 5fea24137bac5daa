/*
 * Sums two source columns, X and Y, and counts the rows so that the covariance and correlation
 * functions can get averages for their second pass. Each column is summed in its own accumulation
 * type. Sums and counts are merged from child results, which is why the result carries the raw
 * sums and the count as well as the averages. For example, int X = 1,2,3 gives a long sum of 6, a
 * count of 3 and an average of 2.0 as a double.
 */
using System;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Stat function preceding the CovarianceFunction.
	/// </summary>
	/// <remarks>
	/// This statistics function calculates the average of two sets of data and passes this information along with other values to another function.
	/// </remarks>
	internal class PreCovarianceFunction : CumulativeStatFunction
	{
		// Accumulation types.
		private TypeCode m_accumulationTypeX;
		/// <summary>
		/// Chosen separately from X, so the two columns can be summed in different types.
		/// </summary>
		private TypeCode m_accumulationTypeY;

		/// <summary>
		/// Only the field matching m_accumulationTypeX is used; the other two stay at zero.
		/// </summary>
		private long m_sumXLong;
		private double m_sumXDouble;
		private decimal m_sumXDecimal;

		private long m_sumYLong;
		private double m_sumYDouble;
		private decimal m_sumYDecimal;

		/// <summary>
		/// Shared by both columns, because a row is counted once whether it adds to one sum or
		/// both.
		/// </summary>
		private long m_count;


		internal PreCovarianceFunction()
		{
		}

		internal PreCovarianceFunction( string resultPropertyName, string sourcePropertyName )
			: base( resultPropertyName, sourcePropertyName )
		{
		}


		internal protected override void Validate()
		{
			base.Validate();
			this.ValidateSourcePropertyName( 2 );
		}

		protected override void Initialize( Type[] sourcePropertyTypes )
		{
			base.Initialize( sourcePropertyTypes );

			// Only the Int64, Double and Decimal results are handled below; any other result
			// leaves that column's sum untouched.
			m_accumulationTypeX = StatFunction.GetDefaultNumericalAccumulationType( sourcePropertyTypes[ 0 ] );
			m_accumulationTypeY = StatFunction.GetDefaultNumericalAccumulationType( sourcePropertyTypes[ 1 ] );
		}

		internal protected override void Reset()
		{
			m_sumXLong = 0;
			m_sumXDouble = 0;
			m_sumXDecimal = 0;

			m_sumYLong = 0;
			m_sumYDouble = 0;
			m_sumYDecimal = 0;

			m_count = 0;
		}

		internal protected override void Accumulate( object[] values )
		{
			// Rejected rows add to neither sum nor the count, which keeps the averages consistent.
			if( !StatFunction.CanProcessValues( values, 2 ) )
				return;

			// X values
			switch( m_accumulationTypeX )
			{
				case TypeCode.Int64:
					// The checked add throws OverflowException instead of wrapping the long sum.
					m_sumXLong = checked( m_sumXLong + Convert.ToInt64( values[ 0 ] ) );
					break;

				case TypeCode.Double:
					m_sumXDouble += Convert.ToDouble( values[ 0 ] );
					break;

				case TypeCode.Decimal:
					m_sumXDecimal += Convert.ToDecimal( values[ 0 ] );
					break;
			}

			// Y values
			switch( m_accumulationTypeY )
			{
				case TypeCode.Int64:
					m_sumYLong = checked( m_sumYLong + Convert.ToInt64( values[ 1 ] ) );
					break;

				case TypeCode.Double:
					m_sumYDouble += Convert.ToDouble( values[ 1 ] );
					break;

				case TypeCode.Decimal:
					m_sumYDecimal += Convert.ToDecimal( values[ 1 ] );
					break;
			}

			// The count is incremented once per row, after both columns are processed.
			m_count = checked( m_count + 1 );
		}


		internal protected override void AccumulateChildResult( StatResult childResult )
		{
			// Children are merged by their sums and counts, not their averages; averaging averages
			// would give wrong results for groups of different sizes.
			PreCovarianceResult covarianceResult = ( PreCovarianceResult )childResult;

			switch( m_accumulationTypeX )
			{
				case TypeCode.Int64:
					m_sumXLong = checked( m_sumXLong + Convert.ToInt64( covarianceResult.SumX ) );
					break;

				case TypeCode.Double:
					m_sumXDouble += Convert.ToDouble( covarianceResult.SumX );
					break;

				case TypeCode.Decimal:
					m_sumXDecimal += Convert.ToDecimal( covarianceResult.SumX );
					break;
			}

			switch( m_accumulationTypeY )
			{
				case TypeCode.Int64:
					m_sumYLong = checked( m_sumYLong + Convert.ToInt64( covarianceResult.SumY ) );
					break;

				case TypeCode.Double:
					m_sumYDouble += Convert.ToDouble( covarianceResult.SumY );
					break;

				case TypeCode.Decimal:
					m_sumYDecimal += Convert.ToDecimal( covarianceResult.SumY );
					break;
			}

			m_count = checked( m_count + covarianceResult.Count );
		}

		internal protected override StatResult GetResult()
		{
			object avgX = null;
			object avgY = null;
			object sumX = null;
			object sumY = null;

			// An empty input throws here, so the dependent functions never receive a zero count.
			if( m_count == 0 )
				throw new DivideByZeroException();

			// X values
			switch( m_accumulationTypeX )
			{
				case TypeCode.Int64:
					sumX = m_sumXLong;
					// Long sums are averaged in double, so avgX is a double while sumX stays a
					// long.
					avgX = ( double )m_sumXLong / ( double )m_count;
					break;

				case TypeCode.Double:
					sumX = m_sumXDouble;
					avgX = m_sumXDouble / ( double )m_count;
					break;

				case TypeCode.Decimal:
					sumX = m_sumXDecimal;
					// Decimal sums keep a decimal average.
					avgX = m_sumXDecimal / ( decimal )m_count;
					break;
			}

			// Y values
			switch( m_accumulationTypeY )
			{
				case TypeCode.Int64:
					sumY = m_sumYLong;
					avgY = ( double )m_sumYLong / ( double )m_count;
					break;

				case TypeCode.Double:
					sumY = m_sumYDouble;
					avgY = m_sumYDouble / ( double )m_count;
					break;

				case TypeCode.Decimal:
					sumY = m_sumYDecimal;
					avgY = m_sumYDecimal / ( decimal )m_count;
					break;
			}

			// The count returned here is the divisor that CovarianceFunction and
			// CorrelationCoefficientFunction use for every row.
			return new PreCovarianceResult( avgX, avgY, m_count, sumX, sumY );
		}
	}
}
