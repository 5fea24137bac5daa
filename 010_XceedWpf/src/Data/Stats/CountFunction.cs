/*
 * Counts the rows of one source property, skipping null and DBNull unless IncludeNullValues is
 * set. Parent counts are built by adding the child counts. The IncludeNullValues flag is part of
 * equivalence, so two counts that differ only in that flag are not merged.
 */
using System;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Represents a statistics function which counts the number of elements in a data set.
	/// </summary>
	public class CountFunction : CumulativeStatFunction
	{
		private bool m_includeNullValues;
		private long m_count;

		public CountFunction() : base()
		{
		}

		public CountFunction( string resultPropertyName, string sourcePropertyName )
			: base( resultPropertyName, sourcePropertyName )
		{
		}

		public CountFunction( string resultPropertyName, string sourcePropertyName, bool includeNullValues )
			: base( resultPropertyName, sourcePropertyName )
		{
			m_includeNullValues = includeNullValues;
		}

		/// <summary>
		/// Gets or sets if the Null values are counted.
		/// </summary>
		public bool IncludeNullValues
		{
			get { return m_includeNullValues; }
			set
			{
				// The flag can only be changed before the function is sealed.
				this.CheckSealed();

				m_includeNullValues = value;
			}
		}

		internal protected override void InitializeFromInstance( StatFunction source )
		{
			base.InitializeFromInstance( source );
			this.IncludeNullValues = ( ( CountFunction )source ).IncludeNullValues;
		}

		internal protected override void Validate()
		{
			base.Validate();
			this.ValidateSourcePropertyName( 1 );
		}

		internal protected override void Reset()
		{
			m_count = 0;
		}

		internal protected override void Accumulate( object[] values )
		{
			// An empty value array counts nothing, even when nulls are included.
			if( values.Length == 0 )
				return;

			if( !this.IncludeNullValues && ( values[ 0 ] == null || values[ 0 ] is DBNull ) )
				return;

			// The checked add throws OverflowException instead of wrapping past long.MaxValue.
			m_count = checked( m_count + 1 );
		}

		internal protected override void AccumulateChildResult( StatResult childResult )
		{
			// A child's count is added directly, so two children counting 3 and 4 give 7.
			m_count = checked( m_count + Convert.ToInt64( childResult.Value ) );
		}

		internal protected override StatResult GetResult()
		{
			return new StatResult( m_count );
		}

		internal protected override bool IsEquivalent( StatFunction statFunction )
		{
			CountFunction other = statFunction as CountFunction;

			// Counts that treat nulls differently give different results, so they must not be
			// treated as equivalent.
			if( other == null || other.IncludeNullValues != this.IncludeNullValues )
				return false;

			return base.IsEquivalent( statFunction );
		}

		internal protected override int GetEquivalenceKey()
		{
			// The flag is XORed into the hash so that keys stay consistent with IsEquivalent.
			return base.GetEquivalenceKey() ^ IncludeNullValues.GetHashCode();
		}
	}
}
