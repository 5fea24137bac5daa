using System.Collections.Generic;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// Represents a statistics function which gets the mode on a data set.
	/// </summary>
	public class ModeFunction : StatFunction
	{
		private bool m_allowMultimodal = false;
		/// <summary>
		/// Counts occurrences per distinct value, using the keys' own Equals and GetHashCode.
		/// </summary>
		private Dictionary<object, int> m_values = new Dictionary<object, int>();

		/// <summary>
		/// Initializes a new instance of <see cref="ModeFunction"/>.
		/// </summary>
		public ModeFunction() : base()
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="ModeFunction"/>.
		/// </summary>
		/// <param name="resultPropertyName">The name of the property on which to store the result.</param>
		/// <param name="sourcePropertyName">The source property on which to calculate.</param>
		public ModeFunction( string resultPropertyName, string sourcePropertyName )
			: base( resultPropertyName, sourcePropertyName )
		{
		}


		/// <summary>
		/// Gets or sets whether the result can be multimodal.
		/// </summary>
		/// <value><see langword="True"/> for a result as an array of occurrences; otherwise <see langword="false"/>.</value>
		public bool AllowMultimodal
		{
			get
			{
				return m_allowMultimodal;
			}
			set
			{
				// Unlike CountFunction.IncludeNullValues, this setter does not check whether the
				// function is sealed.
				m_allowMultimodal = value;
			}
		}


		internal protected override void InitializeFromInstance( StatFunction source )
		{
			base.InitializeFromInstance( source );
			this.AllowMultimodal = ( ( ModeFunction )( source ) ).AllowMultimodal;
		}

		internal protected override void Validate()
		{
			base.Validate();
			this.ValidateSourcePropertyName( 1 );
		}

		internal protected override void Reset()
		{
			m_values.Clear();
		}

		internal protected override void Accumulate( object[] values )
		{
			if( !StatFunction.CanProcessValues( values, 1 ) )
				return;

			if( m_values.ContainsKey( values[ 0 ] ) )
			{
				m_values[ values[ 0 ] ]++;
			}
			else
			{
				m_values[ values[ 0 ] ] = 1;
			}
		}

		internal protected override StatResult GetResult()
		{
			object result = null;
			// Starts at 1, so a value seen only once is never a mode; when all values are distinct
			// the result is null, or an empty array when multimodal.
			int maximumOccurences = 1;

			if( m_allowMultimodal )
			{
				List<object> localResult = new List<object>();

				foreach( KeyValuePair<object, int> value in m_values )
				{
					// A higher count clears the modes kept so far; an equal count is only added
					// once that count is above 1.
					if( value.Value > maximumOccurences )
					{
						localResult.Clear();
						localResult.Add( value.Key );

						maximumOccurences = value.Value;
					}
					else if( value.Value == maximumOccurences )
					{
						if( maximumOccurences > 1 )
							localResult.Add( value.Key );
					}
				}

				// Always send an array of value. This helps with the display of
				// multiple values since there are no quotes (") around the comas.
				result = localResult.ToArray();
			}
			else
			{
				foreach( KeyValuePair<object, int> value in m_values )
				{
					// With a tie only the first value reached in dictionary order is kept, and
					// that order is not defined.
					if( value.Value > maximumOccurences )
					{
						result = value.Key;
						maximumOccurences = value.Value;
					}
				}
			}

			return new StatResult( result );
		}

		internal protected override int GetEquivalenceKey()
		{
			// AllowMultimodal is part of the key because it changes the shape of the result.
			return base.GetEquivalenceKey() ^ m_allowMultimodal.GetHashCode();
		}

		internal protected override bool IsEquivalent( StatFunction statFunction )
		{
			ModeFunction other = statFunction as ModeFunction;

			if( other == null )
				return false;

			if( other.AllowMultimodal != this.AllowMultimodal )
				return false;

			return base.IsEquivalent( statFunction );
		}
	}
}
