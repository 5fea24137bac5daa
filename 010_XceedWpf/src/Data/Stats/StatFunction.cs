using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Base class of the statistics functions calculated over a data source or a group.
	/// </summary>
	/// <remarks>
	/// A function reads the values of its source properties (SourcePropertyName, several names
	/// separated by commas) and stores its result under ResultPropertyName. Once initialized for
	/// the source's member types, it is sealed: its properties can no longer change.
	/// </remarks>
	public abstract class StatFunction
	{
		private string m_resultPropertyName;
		private string m_sourcePropertyName;
		private bool m_isInitialized;
		private bool m_inCalculation;

		/// <summary>
		/// Used by the functions created in XAML.
		/// </summary>
		protected StatFunction()
		{
		}

		protected StatFunction( string resultPropertyName, string sourcePropertyName )
		{
			m_resultPropertyName = resultPropertyName;
			m_sourcePropertyName = sourcePropertyName;
		}

		public string ResultPropertyName
		{
			get { return m_resultPropertyName; }
			set
			{
				this.CheckSealed();
				m_resultPropertyName = value;
			}
		}

		public string SourcePropertyName
		{
			get { return m_sourcePropertyName; }
			set
			{
				this.CheckSealed();
				m_sourcePropertyName = value;
			}
		}

		/// <summary>
		/// False for the functions calculated only from their prerequisites' results.
		/// </summary>
		internal protected virtual bool RequiresAccumulation
		{
			get { return true; }
		}

		/// <summary>
		/// The functions whose results this function is calculated from; none by default.
		/// </summary>
		internal protected virtual StatFunction[] PrerequisiteFunctions
		{
			get { return null; }
		}

		protected bool IsSealed
		{
			get { return m_isInitialized; }
		}

		internal bool IsInitialized
		{
			get { return m_isInitialized; }
		}

		internal bool InCalculation
		{
			get { return m_inCalculation; }
		}

		protected void CheckSealed()
		{
			if( this.IsSealed )
				throw new InvalidOperationException( "An attempt was made to change a statistics function that is already in use." );
		}

		internal void StartCalculation()
		{
			m_inCalculation = true;
		}

		internal void EndCalculation()
		{
			m_inCalculation = false;
		}

		/// <summary>
		/// The source property names, in order.
		/// </summary>
		internal IList<string> GetSourcePropertyNames()
		{
			if( string.IsNullOrEmpty( m_sourcePropertyName ) )
				return new string[ 0 ];

			return m_sourcePropertyName
				.Split( ',' )
				.Select( name => name.Trim() )
				.ToArray();
		}

		internal bool AreSourcePropertyNamesEqual( StatFunction statFunction )
		{
			if( statFunction == null )
				return false;

			return this.GetSourcePropertyNames().SequenceEqual( statFunction.GetSourcePropertyNames() );
		}

		/// <summary>
		/// Sets the function up for the types of its source properties (in the order of
		/// GetSourcePropertyNames) and seals it.
		/// </summary>
		internal void InitializeAccumulationTypes( Type[] sourcePropertyTypes )
		{
			this.Initialize( sourcePropertyTypes );
			m_isInitialized = true;
		}

		protected virtual void Initialize( Type[] sourcePropertyTypes )
		{
		}

		/// <summary>
		/// Checks that the function's properties are set.
		/// </summary>
		internal protected virtual void Validate()
		{
			if( string.IsNullOrEmpty( m_resultPropertyName ) )
				throw new InvalidOperationException( "The ResultPropertyName of a statistics function must be set." );
		}

		/// <summary>
		/// Checks that the function reads exactly the given number of source properties.
		/// </summary>
		protected void ValidateSourcePropertyName( int count )
		{
			if( this.GetSourcePropertyNames().Count( name => name.Length > 0 ) != count )
				throw new InvalidOperationException( string.Format( "The SourcePropertyName of a {0} must name {1} source propert{2}.", this.GetType().Name, count, ( count == 1 ) ? "y" : "ies" ) );
		}

		internal protected virtual void InitializeFromInstance( StatFunction source )
		{
			m_resultPropertyName = source.ResultPropertyName;
			m_sourcePropertyName = source.SourcePropertyName;
		}

		/// <summary>
		/// Receives the results of PrerequisiteFunctions, in the same order.
		/// </summary>
		internal protected virtual void InitializePrerequisites( StatResult[] prerequisitesValues )
		{
		}

		internal protected abstract void Reset();

		/// <summary>
		/// Adds the values of one item's source properties.
		/// </summary>
		internal protected abstract void Accumulate( object[] values );

		internal protected abstract StatResult GetResult();

		/// <summary>
		/// Two functions are equivalent when they calculate the same result: same type and same
		/// source properties.
		/// </summary>
		internal protected virtual bool IsEquivalent( StatFunction statFunction )
		{
			if( statFunction == null || statFunction.GetType() != this.GetType() )
				return false;

			return this.AreSourcePropertyNamesEqual( statFunction );
		}

		internal protected virtual int GetEquivalenceKey()
		{
			int key = this.GetType().GetHashCode();

			foreach( string name in this.GetSourcePropertyNames() )
			{
				key ^= name.GetHashCode();
			}

			return key;
		}

		internal static bool AreEquivalents( StatFunction x, StatFunction y )
		{
			if( object.ReferenceEquals( x, y ) )
				return true;

			if( x == null || y == null )
				return false;

			return x.IsEquivalent( y );
		}

		/// <summary>
		/// True when there are at least count values and none of the first count is null or DBNull.
		/// </summary>
		internal static bool CanProcessValues( object[] values, int count )
		{
			if( values == null || values.Length < count )
				return false;

			for( int i = 0; i < count; i++ )
			{
				if( values[ i ] == null || values[ i ] is DBNull )
					return false;
			}

			return true;
		}

		/// <summary>
		/// Integral sources accumulate as Int64, Single and Double as Double, Decimal as Decimal;
		/// other types cannot be accumulated (Empty).
		/// </summary>
		internal static TypeCode GetDefaultNumericalAccumulationType( Type dataType )
		{
			switch( Type.GetTypeCode( dataType ) )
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
					return TypeCode.Int64;

				case TypeCode.Single:
				case TypeCode.Double:
					return TypeCode.Double;

				case TypeCode.Decimal:
					return TypeCode.Decimal;

				default:
					return TypeCode.Empty;
			}
		}
	}
}
