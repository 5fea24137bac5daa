/*
 * Validate requires exactly one source property. Initialize picks the accumulation type from that
 * property's type, and both Add and GetResult switch on it. Reset zeroes all three running sums.
 * Accumulate adds item values and AccumulateChildResult adds group sums, so a parent's sum can be
 * built from its groups' sums.
 */
using System;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Sum of the source property's values; null values are skipped. Integral sources sum as
	/// Int64 (overflow throws), Single and Double as Double, Decimal as Decimal.
	/// </summary>
	public class SumFunction : CumulativeStatFunction
	{
		/// <summary>
		/// Stays TypeCode.Empty until Initialize runs; with Empty, Add ignores every value and
		/// GetResult returns a null value.
		/// </summary>
		private TypeCode m_accumulationType;
		/// <summary>
		/// Only the sum that matches m_accumulationType is read or written.
		/// </summary>
		private long m_sumLong;
		private double m_sumDouble;
		private decimal m_sumDecimal;

		public SumFunction() : base()
		{
		}

		public SumFunction( string resultPropertyName, string sourcePropertyName )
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
			// For example, an Int32 source gives Int64, a Single source gives Double, and a String
			// source gives Empty.
			m_accumulationType = StatFunction.GetDefaultNumericalAccumulationType( sourcePropertyTypes[ 0 ] );
		}

		/// <summary>
		/// All three sums are cleared, so a reused function starts from zero whatever its type.
		/// </summary>
		internal protected override void Reset()
		{
			m_sumLong = 0;
			m_sumDouble = 0;
			m_sumDecimal = 0;
		}

		internal protected override void Accumulate( object[] values )
		{
			if( !StatFunction.CanProcessValues( values, 1 ) )
				return;

			this.Add( values[ 0 ] );
		}

		internal protected override void AccumulateChildResult( StatResult childResult )
		{
			// A child result is the sum of one group.
			if( childResult.Value == null || childResult.Value is DBNull )
				return;

			// For example, Int64 child sums of 5 and 7 give a sum of 12.
			this.Add( childResult.Value );
		}

		internal protected override StatResult GetResult()
		{
			switch( m_accumulationType )
			{
				case TypeCode.Int64:
					return new StatResult( m_sumLong );

				case TypeCode.Double:
					return new StatResult( m_sumDouble );

				case TypeCode.Decimal:
					return new StatResult( m_sumDecimal );

				default:
					return new StatResult( null );
			}
		}

		private void Add( object value )
		{
			switch( m_accumulationType )
			{
				case TypeCode.Int64:
					// With checked arithmetic, long.MaxValue + 1 throws OverflowException instead
					// of wrapping. Convert.ToInt64 also throws for a UInt64 value above
					// long.MaxValue.
					m_sumLong = checked( m_sumLong + Convert.ToInt64( value ) );
					break;

				case TypeCode.Double:
					m_sumDouble += Convert.ToDouble( value );
					break;

				case TypeCode.Decimal:
					m_sumDecimal += Convert.ToDecimal( value );
					break;
			}
		}
	}
}
