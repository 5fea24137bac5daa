/*
 * Tracks the smallest non-null value of one source property using IComparable, and merges child
 * results the same way. The result is null when no value was seen.
 */
using System;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Represents a statistics function which gets the minimum value of a data set.
	/// </summary>
	public class MinimumFunction : CumulativeStatFunction
	{
		/// <summary>
		/// Holds the current minimum as the original object, not converted.
		/// </summary>
		private object m_min;

		public MinimumFunction() : base()
		{
		}

		public MinimumFunction( string resultPropertyName, string sourcePropertyName ) : base( resultPropertyName, sourcePropertyName )
		{
		}

		internal protected override void Validate()
		{
			base.Validate();
			this.ValidateSourcePropertyName( 1 );
		}

		internal protected override void Reset()
		{
			m_min = null;
		}

		internal protected override void Accumulate( object[] values )
		{
			// Rows rejected by CanProcessValues leave the current minimum unchanged.
			if( !StatFunction.CanProcessValues( values, 1 ) )
				return;

			object value = values[ 0 ];
			IComparable valueI = value as IComparable;

			if( valueI == null )
				throw new InvalidValueException( "MinimumFunction can only work with objects implementing IComparable." );

			// The first value is stored without any comparison.
			if( m_min == null )
			{
				m_min = value;
				return;
			}

			// The comparison is strict, so on a tie the value seen first is kept.
			if( valueI.CompareTo( m_min ) < 0 )
				m_min = value;
		}

		internal protected override void AccumulateChildResult( StatResult childResult )
		{
			object value = childResult.Value;

			// The child value is wrapped in a one-element array so it can go through the same null
			// check as a row; an empty child leaves the minimum unchanged.
			if( !StatFunction.CanProcessValues( new object[]
			{
				value
			},
			1 ) )
				return;

			IComparable valueI = value as IComparable;

			if( valueI == null )
				throw new InvalidValueException( "MinimumFunction can only work with objects implementing IComparable." );

			if( m_min == null )
			{
				m_min = value;
				return;
			}

			if( valueI.CompareTo( m_min ) < 0 )
				m_min = value;
		}

		internal protected override StatResult GetResult()
		{
			return new StatResult( m_min );
		}
	}
}
