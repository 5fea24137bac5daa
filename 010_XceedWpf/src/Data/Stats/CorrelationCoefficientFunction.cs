/*
 * Computes the correlation coefficient between two source values per row in two passes. A
 * PreCovarianceFunction prerequisite first supplies the averages of X and Y and the row count,
 * which InitializePrerequisites copies in. Accumulate then sums the squared deviations of each
 * column and the products of deviations. GetResult divides the covariance by the product of the
 * two population standard deviations. Sums are kept in decimal when any source type is decimal and
 * in double otherwise, and the result is always a double.
 */
using System;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Represents a statistics function which calculates a correlation coefficient significance between two sets of data.
	/// </summary>
	public class CorrelationCoefficientFunction : StatFunction
	{
		/// <summary>
		/// Cached prerequisite array; it is filled only once the function is sealed.
		/// </summary>
		private StatFunction[] m_prerequisites;
		private TypeCode m_accumulationType;

		/// <summary>
		/// Taken from the prerequisite's count rather than counted here, so it is zero until
		/// InitializePrerequisites runs.
		/// </summary>
		private long m_count = 0;

		private double m_avgXDouble;
		private decimal m_avgXDecimal;
		private double m_avgYDouble;
		private decimal m_avgYDecimal;
		/// <summary>
		/// Each product of deviations is added already divided by m_count, so this ends as the
		/// population covariance.
		/// </summary>
		private double m_sumCovDouble;
		private decimal m_sumCovDecimal;
		private double m_sumXVarianceDouble;
		private double m_sumYVarianceDouble;
		private decimal m_sumXVarianceDecimal;
		private decimal m_sumYVarianceDecimal;


		//default construction required by Xaml
		public CorrelationCoefficientFunction(): base()
		{
		}

		public CorrelationCoefficientFunction(string resultPropertyName, string sourcePropertyName)
			: base( resultPropertyName, sourcePropertyName )
		{
		}


		internal protected override StatFunction[] PrerequisiteFunctions
		{
			get
			{
				// Until sealing, each call builds a new prerequisite, so settings changed before
				// sealing are still picked up.
				StatFunction[] result = m_prerequisites;

				if( result == null )
				{
					result = new StatFunction[ 1 ]
					{
						new PreCovarianceFunction( "CorrelationCoefficientFunction.PreCovariance", this.SourcePropertyName )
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
			// Two source properties are required because Accumulate reads values[0] as X and
			// values[1] as Y.
			this.ValidateSourcePropertyName( 2 );
		}

		protected override void Initialize( Type[] sourcePropertyTypes )
		{
			base.Initialize( sourcePropertyTypes );

			m_accumulationType = TypeCode.Double;

			// Any decimal column switches both sums to decimal; for example int and decimal
			// sources give Decimal.
			for( int i = 0; i < sourcePropertyTypes.Length; i++ )
			{
				if( sourcePropertyTypes[ i ] == typeof( decimal ) )
				{
					m_accumulationType = TypeCode.Decimal;
					break;
				}
			}
		}

		internal protected override void Reset()
		{
			m_avgXDouble = 0;
			m_avgYDouble = 0;
			m_avgXDecimal = 0;
			m_avgYDecimal = 0;
			m_count = 0;
			m_sumCovDouble = 0;
			m_sumCovDecimal = 0;
			m_sumXVarianceDouble = 0;
			m_sumYVarianceDouble = 0;
			m_sumXVarianceDecimal = 0;
			m_sumYVarianceDecimal = 0;
		}

		internal protected override void InitializePrerequisites(StatResult[] prerequisitesValues)
		{
			PreCovarianceResult covarianceResult =  ( PreCovarianceResult ) prerequisitesValues[ 0 ];

			switch( m_accumulationType )
			{
				case TypeCode.Double:
					{
						// AvgX and AvgY are converted because the prerequisite may return them as
						// double or decimal, depending on each column's own type.
						m_avgXDouble = Convert.ToDouble( covarianceResult.AvgX );
						m_avgYDouble = Convert.ToDouble( covarianceResult.AvgY );
					}
					break;

				case TypeCode.Decimal:
					{
						m_avgXDecimal = Convert.ToDecimal( covarianceResult.AvgX );
						m_avgYDecimal = Convert.ToDecimal( covarianceResult.AvgY );
					}
					break;
			}

			// This count is the divisor in Accumulate, so this method must run before any row is
			// accumulated.
			m_count = covarianceResult.Count;
		}

		internal protected override void Accumulate( object[] values )
		{
			// Check for Null values.
			if( !StatFunction.CanProcessValues( values, 2 ) )
				return;

			switch( m_accumulationType )
			{
				case TypeCode.Double:
					double valueXDouble = Convert.ToDouble( values[ 0 ] ) - m_avgXDouble;
					double valueYDouble = Convert.ToDouble( values[ 1 ] ) - m_avgYDouble;
					m_sumXVarianceDouble += ( valueXDouble * valueXDouble );
					m_sumYVarianceDouble += ( valueYDouble * valueYDouble );
					// Example with X = 1,2,3 and Y = 2,4,6: the averages are 2 and 4, the X
					// squares sum to 2, the Y squares sum to 8, and the covariance is (2+0+2)/3 =
					// 4/3.
					m_sumCovDouble += ( ( valueXDouble * valueYDouble ) / m_count );
					break;

				case TypeCode.Decimal:
					decimal valueXDecimal = Convert.ToDecimal( values[ 0 ] ) - m_avgXDecimal;
					decimal valueYDecimal = Convert.ToDecimal( values[ 1 ] ) - m_avgYDecimal;
					m_sumXVarianceDecimal += ( valueXDecimal * valueXDecimal );
					m_sumYVarianceDecimal += ( valueYDecimal * valueYDecimal );
					m_sumCovDecimal += ( ( valueXDecimal * valueYDecimal ) / m_count );
					break;
			}
		}

		internal protected override StatResult GetResult()
		{
			object standardDeviationResult = null;

			switch( m_accumulationType )
			{
				case TypeCode.Double:
					{
						// Continuing the example, the denominator is sqrt(2/3)*sqrt(8/3) = 4/3, so
						// the result is exactly 1.
						double denominator = Math.Sqrt( m_sumXVarianceDouble / m_count ) * Math.Sqrt( m_sumYVarianceDouble / m_count );

						// A zero denominator means one column has no spread, for example all X
						// equal, and an exception is thrown instead of returning NaN or infinity.
						if( denominator == 0 )
							throw new DivideByZeroException();

						standardDeviationResult = ( m_sumCovDouble / denominator );
					}
					break;

				case TypeCode.Decimal:
					{
						// The decimal sums are cast to double because Math.Sqrt only takes double,
						// so the decimal path also returns a double.
						double denominator = Math.Sqrt( ( double )m_sumXVarianceDecimal / m_count ) * Math.Sqrt( ( double )m_sumYVarianceDecimal / m_count );

						if( denominator == 0D )
							throw new DivideByZeroException();

						standardDeviationResult = ( ( double )m_sumCovDecimal / denominator );
					}
					break;
			}

			return new StatResult( standardDeviationResult );
		}
	}
}
