using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data.Stats
{
	/// <summary>
	/// The statistics results of a group, by result property name.
	/// </summary>
	public class StatContext
	{
		private readonly Dictionary<string, StatResult> m_results = new Dictionary<string, StatResult>();

		internal StatContext( string[] names, IEnumerable<StatResult> results )
		{
			StatResult[] resultArray = results.ToArray();

			for( int i = 0; i < names.Length; i++ )
			{
				m_results[ names[ i ] ] = ( i < resultArray.Length ) ? resultArray[ i ] : null;
			}
		}

		/// <summary>
		/// The value of the named result; null when it is unknown or failed.
		/// </summary>
		public object this[ string resultPropertyName ]
		{
			get
			{
				StatResult result;
				if( !m_results.TryGetValue( resultPropertyName, out result ) || result == null )
					return null;

				return result.Value;
			}
		}
	}
}
