/*
 * Computes the population covariance of two source values per row in two passes. A
 * PreCovarianceFunction prerequisite supplies the averages of X and Y and the row count.
 * Accumulate then adds each row's product of deviations divided by that count. Sums are kept in
 * decimal when any source type is decimal and in double otherwise, and the result keeps that type.
 */
using System;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Represents a statistics function which calculates a covariance between two sets of data.
	/// </summary>
	public class CovarianceFunction : StatFunction
	{
		/// <summary>
		/// Cached prerequisite array; it is filled only once the function is sealed.
		/// </summary>
		private StatFunction[] m_prerequisites;
		private TypeCode m_accumulationType;
		/// <summary>
		/// Comes from the prerequisite's count and is the divisor for every row, so it must be set
		/// before Accumulate runs.
		/// </summary>
		private long m_count = 0;

		private double m_avgXDouble;
		private decimal m_avgXDecimal;
		private double m_avgYDouble;
		private decimal m_avgYDecimal;
		private double m_sumCovDouble;
		private decimal m_sumCovDecimal;

		//default construction required by Xaml
		public CovarianceFunction()
			: base()
		{
		}

		public CovarianceFunction( string resultPropertyName, string sourcePropertyName )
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
						new PreCovarianceFunction( "CovarianceFunction.PreCovariance", this.SourcePropertyName )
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
			// Two source properties are required: values[0] is X and values[1] is Y.
			this.ValidateSourcePropertyName( 2 );
		}

		protected override void Initialize( Type[] sourcePropertyTypes )
		{
			base.Initialize( sourcePropertyTypes );

			m_accumulationType = TypeCode.Double;

			// A single decimal column is enough to switch accumulation to decimal.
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
			m_avgXDecimal = 0;
			m_avgYDouble = 0;
			m_avgYDecimal = 0;
			m_count = 0L;
			m_sumCovDouble = 0;
			m_sumCovDecimal = 0;
		}

		internal protected override void InitializePrerequisites( StatResult[] prerequisitesValues )
		{
			PreCovarianceResult covarianceResult = ( PreCovarianceResult )prerequisitesValues[ 0 ];

			switch( m_accumulationType )
			{
				case TypeCode.Double:
					{
						// Conversion is needed because the prerequisite may return each average as
						// double or decimal.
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

			m_count = covarianceResult.Count;
		}

		internal protected override void Accumulate( object[] values )
		{
			// Check for null values
			if( !StatFunction.CanProcessValues( values, 2 ) )
				return;

			switch( m_accumulationType )
			{
				case TypeCode.Double:
					// Dividing each term by the count makes the running sum the final covariance.
					// For X = 1,2,3 and Y = 2,4,6 with averages 2 and 4, the terms are 2/3, 0 and
					// 2/3, giving 4/3.
					m_sumCovDouble += ( ( Convert.ToDouble( values[ 0 ] ) - m_avgXDouble ) * ( Convert.ToDouble( values[ 1 ] ) - m_avgYDouble ) ) / m_count;
					break;

				case TypeCode.Decimal:
					// Decimal division by a zero count throws DivideByZeroException here.
					m_sumCovDecimal += ( ( Convert.ToDecimal( values[ 0 ] ) - m_avgXDecimal ) * ( Convert.ToDecimal( values[ 1 ] ) - m_avgYDecimal ) ) / m_count;
					break;
			}
		}

		internal protected override StatResult GetResult()
		{
			object standardDeviationResult = null;

			switch( m_accumulationType )
			{
				case TypeCode.Double:
					// The result is boxed as double or decimal, matching the accumulation type.
					standardDeviationResult = m_sumCovDouble;
					break;

				case TypeCode.Decimal:
					standardDeviationResult = m_sumCovDecimal;

					break;
			}

			return new StatResult( standardDeviationResult );
		}
	}
}
